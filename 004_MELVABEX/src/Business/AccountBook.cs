using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Business
{
    /// <summary>
    /// Account-book rules: an entry moves its asset account's balance, up for income and down for
    /// expense, so the account's balance runs with the entries booked against it.
    /// </summary>
    public static class AccountBook
    {
        /// <summary>+1 for an income entry, -1 for an expense: the project's type, or the root 1 (收入) / 0 (支出) itself.</summary>
        private static int Sign(ICBCRMQueryFactory factory, Models.Entity.AccountBook model)
        {
            var projectId = model.ProjectId.GetValueOrDefault();
            if (projectId == 0 || projectId == 1)
                return projectId == 1 ? 1 : -1;
            var project = factory.Create<Project>().FirstOrDefault(p => p.Id == projectId);
            return project != null && project.Type == 1 ? 1 : -1;
        }

        private static void Move(ICBCRMQueryFactory factory, Models.Entity.AccountBook model, int direction)
        {
            var account = factory.Create<Assets>().FirstOrDefault(a => a.Id == model.AccountId);
            if (account == null)
                return;
            account.Balance = account.Balance.GetValueOrDefault() + direction * Sign(factory, model) * model.Amount.GetValueOrDefault();
            factory.Repository.Update(account);
        }

        public static void AddAccountBook(ICBCRMQueryFactory factory, Models.Entity.AccountBook model)
        {
            var last = factory.Create<Models.Entity.AccountBook>().OrderByDescending(m => m.No).FirstOrDefault();
            model.No = last != null && last.No.HasValue ? last.No.Value + 1 : 1;
            model.AddTime = model.AddTime ?? DateTime.Now;
            model.AddBy = factory.Create<User>().FirstOrDefault(u => u.Id == model.currUserId);
            factory.Repository.Save(model);
            Move(factory, model, 1);
            factory.Repository.SubmitChange();
        }

        /// <summary>Takes the stored entry's effect off its account and books the edited one.</summary>
        public static void UpdateAccountBook(ICBCRMQueryFactory factory, Models.Entity.AccountBook model)
        {
            var rows = factory.NRepository.Find(new Dictionary<string, object> { { "id", model.Id } },
                "select AccountId, ProjectId, Amount from AccountBook where Id = @id").Tables[0].Rows;
            if (rows.Count > 0)
            {
                var stored = new Models.Entity.AccountBook
                {
                    AccountId = rows[0]["AccountId"] as long?,
                    ProjectId = rows[0]["ProjectId"] as long?,
                    Amount = rows[0]["Amount"] as decimal?
                };
                RollBack(factory, stored);
            }
            Move(factory, model, 1);
            factory.Repository.Update(model);
            factory.Repository.SubmitChange();
        }

        /// <summary>Takes the entry's amount back off its account's balance.</summary>
        public static void RollBack(ICBCRMQueryFactory factory, Models.Entity.AccountBook model)
        {
            Move(factory, model, -1);
        }
    }
}
