/*
 * Helpers nested in ProductController for product price exports and special-price copying.
 * SupplyListCellWriter is a per-cell callback for an NPOI sheet export. It styles the first two
 * rows and writes a price label into the PRICE_MEMBER cell of each later row. Its public fields
 * must be filled in before the export runs. SpecialPriceCopier rewrites a SpecialPrice so it
 * belongs to model, then saves it through factory.
 */
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 供货清单导出时设置单元格样式和价格
        /// </summary>
        private sealed partial class SupplyListCellWriter
        {
            /// <summary>
            /// Created on first use and then reused by every later cell of that row, so the
            /// workbook gets one style per row instead of one per cell.
            /// </summary>
            public ICellStyle hstyle, tstyle;
            public List<CustomerPrice> cpriceList;
            public List<SpecialPrice> gradepriceList;
            /// <summary>
            /// Indexed as 0 for the product's general price, 1 for a member-grade special price and
            /// 2 for a general special price, so it needs at least three entries.
            /// </summary>
            public string[] priceTypes;
            public long gradeid;
            public MemberGrade grade;

            /// <summary>
            /// Rows 0 and 1 are styled whatever their member. In later rows only PRICE_MEMBER cells
            /// are written; all other cells are left alone with Handled unset.
            /// </summary>
            public void on_SetMemberHandler1(object sender, SetMemberArgs e)
            {
                if (e.RowIndex == 0)
                {
                    if (hstyle == null)
                    {
                        hstyle = e.WorkBook.CreateCellStyle();
                        hstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                        var font = e.WorkBook.CreateFont();
                        font.Boldweight = 700;
                        font.FontHeightInPoints = 16;
                        hstyle.SetFont(font);
                    }
                    e.Cell.CellStyle = hstyle;
                }
                else if (e.RowIndex == 1)
                {
                    if (tstyle == null)
                    {
                        tstyle = e.WorkBook.CreateCellStyle();
                        tstyle.WrapText = true;//自动换行
                        var tfont = e.WorkBook.CreateFont();
                        tfont.Boldweight = 700;
                        tfont.FontHeightInPoints = 14;
                        tstyle.SetFont(tfont);
                    }
                    e.Cell.CellStyle = tstyle;
                }
                else if (e.Member == "PRICE_MEMBER")
                {
                    var product = (Product)sender;
                    CustomerPrice customerPrice = null;
                    if (cpriceList != null)
                    {
                        // If a product has several customer prices, the first one wins. A customer
                        // price takes precedence over every special price.
                        customerPrice = cpriceList.Where(m => m.ProductId == product.Id).FirstOrDefault();
                    }
                    string typeName;
                    decimal? price;
                    if (customerPrice != null)
                    {
                        price = customerPrice.Price;
                        // For example, PriceType 1 gives priceTypes[1]. A null PriceType fails
                        // both lifted comparisons and gets OTHER_PRICE_TYPE.
                        if (customerPrice.PriceType >= 0 && customerPrice.PriceType <= 2)
                        {
                            typeName = priceTypes[customerPrice.PriceType.Value];
                        }
                        else
                        {
                            typeName = "OTHER_PRICE_TYPE";
                        }
                    }
                    else
                    {
                        //特批价格
                        var special = gradepriceList.Where(m => m.ProductId == product.Id && m.Type == 0).FirstOrDefault();
                        // A Type 0 entry without Prints is skipped and the grade lookup runs
                        // instead. gradepriceList is queried without a null check, so it must be
                        // set.
                        if (special != null && special.Prints.HasValue)
                        {
                            typeName = priceTypes[2];
                            price = special.Prints;
                        }
                        else
                        {
                            //会员等级特批价格
                            special = gradepriceList.Where(m => m.ProductId == product.Id && m.Type == 1 && m.MemberGrade == gradeid).FirstOrDefault();
                            if (special != null && special.Prints.HasValue)
                            {
                                // With a grade named Gold, this gives priceTypes[1] followed by
                                // (Gold).
                                typeName = priceTypes[1] + (grade == null ? "" : "(" + grade.Name + ")");
                                price = special.Prints;
                            }
                            else
                            {
                                // Last fallback, used when neither special price applies. The
                                // price may still be null.
                                typeName = priceTypes[0];
                                price = product.GeneralCustomerPrice;
                            }
                        }
                    }
                    // When price is null, only the label and separator are written.
                    e.Cell.SetCellValue(typeName + "PRICE_SEPARATOR" + (!price.HasValue ? "" : price.Value.ToString("PRICE_FORMAT").Replace("PRICE_TRIM", "")));
                    e.Handled = true;
                }
            }
        }

        private sealed class CustomerScope
        {
            public Customer cmodel;
            public long id;
        }

        /// <summary>
        /// 复制特批价格到产品
        /// </summary>
        private sealed partial class SpecialPriceCopier
        {
            public ICBCRMQueryFactory factory;
            public Product model;

            /// <summary>
            /// Mutates the passed object itself. Clearing Id and CustomerId and setting Type 1
            /// keeps its MemberGrade as a grade price for model.
            /// </summary>
            public void CopyAsGradePrice(SpecialPrice m)
            {
                m.Id = 0;
                m.ProductId = model.Id;
                m.Type = 1;
                m.CustomerId = null;
                factory.NRepository.Save(m, null, "");
            }

            /// <summary>
            /// Mirror of CopyAsGradePrice. It sets Type 0 and drops MemberGrade but keeps any
            /// CustomerId.
            /// </summary>
            public void CopyAsGeneralPrice(SpecialPrice m)
            {
                m.Id = 0;
                m.ProductId = model.Id;
                m.Type = 0;
                m.MemberGrade = null;
                factory.NRepository.Save(m, null, "");
            }
        }
    }
}
