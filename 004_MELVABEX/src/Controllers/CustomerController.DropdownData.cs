/*
 * Builds, in one call, every option list that the customer dropdowns need. LoadDictData reads
 * dictionary entries for a fixed set of dictionary ids once, and can narrow them to enabled rows.
 * It then splits that in-memory list by dictionary id into one list per field. It also reads areas
 * that are not in the recycle bin, when asked to, and reads all member grades. Every list is
 * projected to small anonymous items and gathered into one anonymous object whose property names
 * are what callers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using MELVABEX.Utility;
using System.Data;
using System.Dynamic;
using System.Web;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region 加载下拉框数据源

        /// <summary>
        /// The attribute keeps the JIT from inlining this method into its callers. needLocation
        /// decides whether areas are queried at all. filterEnable decides whether disabled
        /// dictionary entries reach the per-field lists.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        object LoadDictData(ICBCRMQueryFactory factory, bool needLocation = true, bool filterEnable = false)
        {
            // The filter stays on the IQueryable, so the query source applies it before any rows
            // are materialized. DictionaryId is checked for null because it is compared as a
            // nullable value. Rows whose id is not one of these constants never reach any list
            // below, so a field whose enum value is not in this set comes back as an empty list.
            IQueryable<DictionaryData> dictData = factory.Query<DictionaryData>().Where(d => d.DictionaryId != null
               && (d.DictionaryId == 100103L
               || d.DictionaryId == 100026L
               || d.DictionaryId == 100027L
               || d.DictionaryId == 100011L
               || d.DictionaryId == 100012L
               || d.DictionaryId == 100014L
               || d.DictionaryId == 100013L
               || d.DictionaryId == 100015L
               || d.DictionaryId == 100017L
               || d.DictionaryId == 100025L
               || d.DictionaryId == 100016L
               || d.DictionaryId == 100010L
               || d.DictionaryId == 100009L
               || d.DictionaryId == 100075L
               || d.DictionaryId == 100090L
               || d.DictionaryId == 100076L
               || d.DictionaryId == 100102L
               || d.DictionaryId == 100008L
               || d.DictionaryId == 100120L)

               );


            // This is composed onto the same query. When filterEnable is true, disabled entries
            // are dropped before ToList. When it is false they stay in list and appear in every
            // per-field list below, because those lists read list rather than dictData1.
            if (filterEnable)
            {
                dictData = dictData.Where(p => p.Enable == true);
            }


            // The dictionary data is materialized once. Every per-field list below filters this
            // in-memory list, so the dictionary table is queried only one time however many fields
            // are built.
            List<DictionaryData> list = dictData.ToList();
            // The list starts empty, so when needLocation is false the Nationality property holds
            // an empty list rather than null.
            List<Area> area = new List<Area>();
            if (needLocation)
            {
                // Areas come back as a flat list, each with its ParentId. Any tree building is
                // left to whoever reads Nationality.
                area = factory.Query<Area>().Where(p => p.InRecycleBin == false).ToList();

            }

            //绑定结果
            var al = area.Select(d => new
            {
                AreaId = d.Id,
                Name = d.Data,
                ParentId = d.ParentId
            }).ToList();

            // Disabled entries are dropped here whatever filterEnable is set to. This subset feeds
            // only Location2, which therefore mixes enabled entries from all the selected
            // dictionaries, told apart only by DictionaryId.
            var dictData1 = list.Where(d => d.Enable == true).ToList();

            //绑定结果
            var data = dictData1.OrderBy(d => d.Sort).OrderByDescending(d => d.IsSystem).Select(d => new
            {
                DictionaryId = d.DictionaryId,
                Name = d.Data,
                ParentId = d.ParentId
            }).ToList();

            // Every field list follows this pattern: keep one dictionary id, then apply two
            // orderby clauses. The second clause becomes the primary key. Because LINQ to Objects
            // sorts stably, items with equal IsSystem keep their Sort order. For example, input
            // rows (Sort 2, system), (Sort 1, not system), (Sort 1, system) come out as Sort 1
            // system, Sort 2 system, Sort 1 not system.
            var vm = (from d in list
                      where d.DictionaryId == (long)MemberDetailField.MaritalStatus
                      orderby d.Sort
                      orderby d.IsSystem descending
                      select new
                      {
                          // The cast gives ParentId the same nullable type in every per-field
                          // list.
                          DictionaryId = d.DictionaryId,
                          Name = d.Data,
                          ParentId = (long?)d.ParentId
                      }).ToList();


            var vm2 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.EducationDegree
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           // EducationDegree items also carry interestIndex, a copy of Sort, so
                           // the caller gets each entry's sort position next to its name.
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId,
                           interestIndex = d.Sort
                       }).ToList();


            var vm3 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.Profession
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           // Profession items carry the same extra interestIndex copied from Sort.
                           // The other lists have only the three common properties.
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId,
                           interestIndex = d.Sort
                       }).ToList();


            var vm4 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.Industry
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();


            var vm5 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.EmployeeScale
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();

            var vm6 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.EconomicsForms
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();



            var vm7 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.AnnualIncome
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();



            var vm8 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.CustomerSources
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();



            var vm9 = (from d in list
                       where d.DictionaryId == (long)MemberDetailField.EnmeetCustomerType
                       orderby d.Sort
                       orderby d.IsSystem descending
                       select new
                       {
                           DictionaryId = d.DictionaryId,
                           Name = d.Data,
                           ParentId = (long?)d.ParentId
                       }).ToList();


            // These AfterLossOfPredicament entries are returned under the InterestIndex property,
            // not under a name of their own.
            var vm10 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.AfterLossOfPredicament
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();

            // ChannelLevel, ChannelType and BusinessLevel each repeat the shared filter-and-order
            // pattern with their own dictionary id.
            var vm11 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.ChannelLevel
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();

            var vm12 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.ChannelType
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();

            var vm13 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.BusinessLevel
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();


            // The MemberFieldSourceDictId entries are returned as MemberFieldSource.
            var vm14 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.MemberFieldSourceDictId
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();

            var vm15 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.ClubIntrestChoose
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();


            // The two family lists are kept separate: FamilyMemberType holds member types, and the
            // relation list below is returned as FamilyMemberRelationship.
            var vm16 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.FamilyMemberType
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();


            var vm17 = (from d in list
                        where d.DictionaryId == (long)MemberDetailField.FamilyMemberRelation
                        orderby d.Sort
                        orderby d.IsSystem descending
                        select new
                        {
                            DictionaryId = d.DictionaryId,
                            Name = d.Data,
                            ParentId = (long?)d.ParentId
                        }).ToList();


            // Member grades come from their own query, ordered by Sort at the source. They have no
            // enable or recycle-bin filter, so filterEnable does not affect them.
            var memberGrade = factory.Query<MemberGrade>().OrderBy(p => p.Sort).ToList();
            // Besides the id and title, each grade carries its upgrade value, prolonged value,
            // organization form and validity period.
            var memberGradeViewModel = memberGrade.Select(d => new
            {
                MemberGradeId = d.Id,
                Name = d.Title,
                MemberUpgradeValue = d.MemberUpgradeValue,

                MemberProlongedValue = d.MemberProlongedValue,
                OrganizationForm = d.OrganizationForm,
                ValidityPeriod = d.ValidityPeriod
            }).ToList();

            //证件类型

            var vm19 =
               (from d in list
                where d.DictionaryId == (long)MemberDetailField.PaperworkType
                orderby d.Sort
                orderby d.IsSystem descending
                select new
                {
                    // The id-type entries follow the same pattern. The list is held as vm19 and
                    // returned as PaperworkType.
                    DictionaryId = d.DictionaryId,
                    Name = d.Data,
                    ParentId = (long?)d.ParentId
                }).ToList();

            // The result is an anonymous type, so callers can only reach its members by property
            // name, and renaming a property changes what they see. Several names differ from their
            // source: InterestIndex holds AfterLossOfPredicament entries, Nationality holds areas,
            // and Location2 holds all enabled dictionary entries.
            return new
            {
                MemberGrade = memberGradeViewModel,
                Location2 = data,
                MaritalStatus = vm,
                EducationDegree = vm2,
                Profession = vm3,
                Industry = vm4,
                EmployeeScale = vm5,
                EconomicsForms = vm6,
                AnnualIncome = vm7,
                CustomerSources = vm8,
                EnmeetCustomerType = vm9,
                InterestIndex = vm10,
                ChannelLevel = vm11,
                ChannelType = vm12,
                BusinessLevel = vm13,
                Nationality = al,
                MemberFieldSource = vm14,
                ClubIntrestChoose = vm15,
                FamilyMemberType = vm16,
                FamilyMemberRelationship = vm17,
                PaperworkType = vm19
            };
        }
        #endregion
    }
}
