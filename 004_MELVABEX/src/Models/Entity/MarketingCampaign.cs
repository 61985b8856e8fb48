using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class MarketingCampaign : Basic<long>
    {
        public virtual string CampaignTheme { get; set; }
        public virtual string AudienceTargetGroup { get; set; }
        public virtual string PromotionalProducts { get; set; }
        public virtual long? State { get; set; }
        public virtual decimal? ActualSales { get; set; }

        // Not stored: the campaign's resources and equipment, material gear, matching training and tasks as posted.
        public List<ResourcesAndEquipment> resEquList;
        public List<MaterialGear> matGearList;
        public List<MatingTrain> matTraList;
        public List<CombatMmissions> comMmisList;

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
