// What the dictionary and member-grade helpers of CustomerController.DropdownData and .DictSelectors call: the usable-entry rule, the split-off closure's cached handler, the entity key and the dictionaries of the member fields.
using System;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private static EventHandler<ParsePropEventArgs> cachedParsePropHandler;

        /// <summary>An entry is usable while enabled and outside the recycle bin.</summary>
        private static bool IsDictionaryDataUsable(DictionaryData d)
        {
            return d.Enable && !d.InRecycleBin;
        }

        private static void HandleParseProp(object sender, ParsePropEventArgs args)
        {
            throw new NotSupportedException();
        }

        private static long GetEntityKey(Basic<long> entity)
        {
            return entity.Id;
        }
    }

    /// <summary>The dictionaries of the member detail fields (ids of LoadDictData's query, given in its order: chosen here).</summary>
    public enum MemberDetailField : long
    {
        MaritalStatus = 100103L,
        EducationDegree = 100026L,
        Profession = 100027L,
        Industry = 100011L,
        EmployeeScale = 100012L,
        EconomicsForms = 100014L,
        AnnualIncome = 100013L,
        CustomerSources = 100015L,
        EnmeetCustomerType = 100017L,
        AfterLossOfPredicament = 100025L,
        ChannelLevel = 100016L,
        ChannelType = 100010L,
        BusinessLevel = 100009L,
        MemberFieldSourceDictId = 100075L,
        ClubIntrestChoose = 100090L,
        FamilyMemberType = 100076L,
        FamilyMemberRelation = 100102L,
        PaperworkType = 100008L
    }
}
