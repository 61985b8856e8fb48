/*
 * Describes the data behind home desk panels: CustomerDeskData is a plain record of one customer
 * row, and HomeDeskData configures one panel. A caller creates a HomeDeskData and calls init with
 * a panel key, which sets the id, a parent index taken from the key's position in a fixed
 * ordering, and the title. For four of the keys it also sets a "more" link, a detail link and the
 * column definitions. Columns are anonymous objects in a List<object>, so a reader sees only each
 * object's own properties, and columns differ in which ones they carry.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// Holds one customer line for a desk panel; Date is nullable, so a customer without a creation
    /// time carries null rather than a default date.
    /// </summary>
    public class CustomerDeskData
    {
        /// <summary>
        /// 客户ID,编号
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 客户类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 客户创建时间
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// 客户维护人
        /// </summary>
        public string Owner { get; set; }
    }

    /// <summary>
    /// The private _types array fixes the order of the six panel keys, and init turns a key's
    /// position in it into a 1-based ParentId; Rows is never filled by this class.
    /// </summary>
    public class HomeDeskData
    {
        /// <summary>
        /// 标题顺序
        /// </summary>
        static string[] _types =
        {
            "c-wait","c-more","m-wait","m-accept","ma-ing","ma-finish"
        };

        /// <summary>
        /// 区域ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 区域父ID
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// 区域标识 c-客户，m-商机，ma-市场活动
        /// </summary>
        public string HeadType { get; set; }

        /// <summary>
        /// 区域标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 查看更多url
        /// </summary>
        public string MoreUrl { get; set; }

        /// <summary>
        /// 查看详情url
        /// </summary>
        public string DetailUrl { get; set; }

        /// <summary>
        /// 标题行
        /// </summary>
        public List<object> Titles { get; set; }

        /// <summary>
        /// 行数据
        /// </summary>
        public List<object> Rows { get; set; }

        /// <summary>
        /// Fields that a branch does not assign keep whatever they held before, so calling init
        /// again on the same object can leave an earlier DetailUrl, MoreUrl or Titles in place.
        /// </summary>
        public void init(string headType, int id, string title, string moreUrl=null)
        {
            Id = id;
            HeadType = headType;
            // Array.IndexOf compares the strings exactly, so any difference in case or spacing
            // gives -1.
            int typeIdx=Array.IndexOf(_types, headType);
            if (typeIdx != -1)
            {
                // For example "m-wait" sits at index 2 and gives ParentId 3; an unknown key leaves
                // ParentId unchanged, which is 0 on a new object.
                ParentId = typeIdx + 1;
            }
            Title = title;
            // Only four of the six keys in _types have a branch; for "m-accept", "ma-finish" or an
            // unknown key init sets just Id, HeadType, ParentId and Title.
            switch (HeadType)
            {
                case "c-wait"://待处理客户
                    // A non-null moreUrl from the caller overrides the default list page; null
                    // falls back to it.
                    MoreUrl = moreUrl ?? "/Csm/WaitClManageview";
                    // Unlike the other branches this one sets no DetailUrl; the detail link lives
                    // only in the first column's Url. The four widths add up to 100%.
                    Titles = new List<object> {
                        new
                        {
                            // Each column names a Property of the row data to show; CellType
                            // "link" pairs with Url and UrlTitle, and "date" marks a date value.
                            Title="编号",
                            Property="ClNo",
                            Width="20%",
                            CellType="link",
                            Url="/Csm/ClDetail",
                            UrlTitle="客户详情"
                        },
                        new
                        {
                            Title="客户名称",
                            Property="ClName",
                            Width="30%",
                            Align="center"
                        },
                        new
                        {
                            Title="维护人",
                            Property="MaintenanceUser",
                            Width="20%",
                            Align="center"
                        },
                        new
                        {
                            Title="录入日期",
                            Property="CreateTime",
                            Width="30%",
                            CellType="date",
                            Align="center"
                        }
                    };
                    break;
                case "c-more": //客户延期
                    MoreUrl = moreUrl ?? "/Csm/ClExtensionIndex";
                    DetailUrl = "/Csm/ClDetail";
                    // These three widths add up to 80% (20+30+30), leaving part of the row
                    // unallocated.
                    Titles = new List<object> {
                        new
                        {
                            Title="编号",
                            Property="ClNo",
                            Width="20%",
                            CellType="link",
                            Url="/Csm/ClDetail"
                        },
                        new
                        {
                            Title="客户名称",
                            Property="ClName",
                            Width="30%",
                            Align="center"
                        },
                        new
                        {
                            Title="申请到期日",
                            Property="EffectDate",
                            Width="30%",
                            CellType="date",
                            Align="center"
                        }
                    };
                    break;
                case "m-wait": //商机待分配
                    MoreUrl = moreUrl ?? "/Cmcm/ManageEndcBrawWin";
                    DetailUrl = "/Cmcm/EndcBrawWinDetail";
                    Titles = new List<object>
                    {
                        new
                        {
                            // The next column's Property "Cl.Name" is a dotted path into a nested
                            // object of the row, while this column reads Id directly.
                            Title="编号",
                            Property="Id",
                            Width="20%",
                            CellType="link",
                            Url="/Cmcm/EndcBrawWinDetail",
                            UrlTitle="商机详情"
                        },
                        new
                        {
                            Title="客户",
                            Property="Cl.Name",
                            Width="20%",
                            CellType="link",
                            Url="/Csm/ClDetail",
                            UrlTitle="商机详情"
                        },
                        new{
                            Title="商机",
                            Property="Title",
                            Width="30%",
                            Align="center"
                        },
                        new{
                            Title="创建时间",
                            Property="StartTime",
                            Width="30%",
                            CellType="date",
                            Align="center"
                        }
                    };
                    break;
                // "ma-ing" is at index 4 in _types, so this panel gets ParentId 5.
                case "ma-ing": //待执行市场活动
                    MoreUrl = moreUrl ?? "/Cmcm/WaitCommoActiv";
                    DetailUrl = "/Cmcm/CommoActivDetail";
                    Titles = new List<object>
                    {
                        new
                        {
                            // As with "c-more", these columns total 80%, and the activity name
                            // column is left-aligned where the others are centered.
                            Title="编号",
                            Property="ActivNo",
                            Width="20%",
                            CellType="link",
                            Url="/Cmcm/CommoActivDetail",
                            UrlTitle="活动详情"
                        },
                        new{
                            Title="活动名称",
                            Property="ActivName",
                            Width="30%",
                            Align="left"
                        },
                        new{
                            Title="申请起始日",
                            Property="EffectDate",
                            Width="30%",
                            CellType="date",
                            Align="center"
                        }
                    };
                    break;
            }
        }
    }

}
