using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class MarketingCampaign : Basic<long>
    {
        public virtual string CampaignTheme { get; set; }
        /// <summary>The campaign's plan and figures as MarketController.DynamicRecords keeps them.</summary>
        public virtual string Name { get; set; }
        public virtual DateTime? Start { get; set; }
        public virtual DateTime? End { get; set; }
        public virtual User MarketCampaignManager { get; set; }
        public virtual string MarketCampaignType { get; set; }
        public virtual string ActivityType { get; set; }
        public virtual decimal? Budget { get; set; }
        public virtual decimal? EstimatedCost { get; set; }
        public virtual decimal? ActualCost { get; set; }
        public virtual decimal? ExpectedRevenue { get; set; }
        public virtual decimal? ActualIncomeequest { get; set; }
        public virtual string ClientsNumberequest { get; set; }
        public virtual bool? SearchMarketing { get; set; }
        public virtual bool? DirectControl { get; set; }
        public virtual string Methodology { get; set; }
        public virtual string ActualDuration { get; set; }
        public virtual string AudienceTargetGroup { get; set; }
        public virtual string PromotionalProducts { get; set; }
        public virtual long? State { get; set; }
        public virtual decimal? ActualSales { get; set; }
        public virtual int? ClueQuantity { get; set; }
        public virtual long? LastStatus { get; set; }
        public virtual string RelevanceCustomers { get; set; }
        public virtual int? RelevanceCustomer { get; set; }
        public virtual decimal? RelevanceMoney { get; set; }
        public virtual double? ConversionRate { get; set; }
        public virtual int? RelevancePerson { get; set; }
        public virtual User Master { get; set; }
        public virtual DateTime? PerformTime { get; set; }
        public virtual IList<User> Users { get; set; }
        public virtual DictionaryData marketProductgroupcodeValue { get; set; }
        public virtual DictionaryData marketProducttype { get; set; }
        public virtual DictionaryData marketProbetype { get; set; }
        /// <summary>The campaign's type (a dictionary entry's id), state, sponsor (a user's id), last editor and projects (MarketController.FormPages).</summary>
        public virtual long? Category { get; set; }
        public virtual string Status { get; set; }
        public virtual long? Sponsor { get; set; }
        public virtual User ModifyBy { get; set; }
        public virtual IList<MarketingCampaignProject> MarketingCampaignProjects { get; set; }

        /// <summary>True for a stored campaign (one that was found).</summary>
        public virtual bool HasData { get { return Id > 0; } }

        /// <summary>
        /// Hands each campaign the customer's campaign clues lead to to update (a customer with no such clue
        /// leads to none) and stores it. The role and the key text are not read: no file says what they select.
        /// </summary>
        public static void HasCooperated(Brivenex.QDF.IDAL.IRepository repository, long customerId, string role, Action<MarketingCampaign> update, string key)
        {
            var campaignIds = repository.Queryable<Clues>().Where(c => c.CustomerId == customerId && c.RelationSource == ClueRelationSource.RelationSource_MarketingCampaign).ToList().Select(c => c.RelationSourceObject).Distinct().ToList();
            foreach (var id in campaignIds)
            {
                var campaign = repository.FindById(typeof(MarketingCampaign), id) as MarketingCampaign;
                if (campaign == null) continue;
                update(campaign);
                repository.Update(campaign);
            }
        }

        // Not stored: the campaign's resources and equipment, material gear, matching training and tasks as posted.
        public List<ResourcesAndEquipment> resEquList;
        public List<MaterialGear> matGearList;
        public List<MatingTrain> matTraList;
        public List<CombatMmissions> comMmisList;
        // Not stored: the campaign's parent, sub-campaigns, departments and activities as posted.
        public MarketingCampaign Parent;
        public IList<MarketingCampaign> Children;
        public IList<Group> Departments;
        public IList<MarketActivity> MarketActivities;

        /// <summary>Saves the posted related lines under this campaign.</summary>
        public virtual void RelevanceAdd()
        {
            var repository = GetRepository();
            foreach (var line in resEquList ?? new List<ResourcesAndEquipment>()) { line.MarketingCampaign = this; SaveLine(repository, line); }
            foreach (var line in matGearList ?? new List<MaterialGear>()) { line.MarketingCampaign = this; SaveLine(repository, line); }
            foreach (var line in matTraList ?? new List<MatingTrain>()) { line.MarketingCampaign = this; SaveLine(repository, line); }
            foreach (var line in comMmisList ?? new List<CombatMmissions>()) { line.MarketingCampaign = this; SaveLine(repository, line); }
        }

        private static void SaveLine(Brivenex.QDF.IDAL.IRepository repository, Basic<long> line)
        {
            line.Id = 0;
            line.AddTime = DateTime.Now;
            repository.Save(line);
        }

        /// <summary>Deletes the stored related lines of the campaign of id (the posted ones are saved again).</summary>
        public virtual void RelevanceDel(long id)
        {
            var repository = GetRepository();
            foreach (var line in repository.Queryable<ResourcesAndEquipment>().Where(x => x.MarketingCampaign.Id == id).ToList()) repository.Delete(line);
            foreach (var line in repository.Queryable<MaterialGear>().Where(x => x.MarketingCampaign.Id == id).ToList()) repository.Delete(line);
            foreach (var line in repository.Queryable<MatingTrain>().Where(x => x.MarketingCampaign.Id == id).ToList()) repository.Delete(line);
            foreach (var line in repository.Queryable<CombatMmissions>().Where(x => x.MarketingCampaign.Id == id).ToList()) repository.Delete(line);
        }
    }
}
