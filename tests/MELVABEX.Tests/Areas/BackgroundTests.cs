using System;
using System.Linq;
using System.Threading;
using MELVABEX.Tests.Host;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>
    /// The background jobs: each task is run through the program's own wiring (the
    /// handlers InitializeHandler subscribes on the first controller request), without waiting for
    /// the timers' due times, and checked by its effect in the database.
    /// </summary>
    [Collection("Site")]
    public class BackgroundTests : SignedInTest
    {
        public BackgroundTests(SiteFixture site)
            : base(site)
        {
            // The first controller request wires the init tasks and the background services.
            Get("/Mobile/SiteGolbal");
        }

        private void Run(string eventName, string handler)
        {
            var failure = _site.Installed.RunSubscribed(eventName, handler);
            Assert.True(failure == "", failure);
        }

        // start-up: the system article types are seeded (or marked system again) once each
        [Fact]
        public void TheStartUpTasksSeedTheSystemArticleTypesAndTheSmsChannels()
        {
            Sql("UPDATE ArticlesType SET IsSystem = 0 WHERE ParentId = 0 AND Name = '文章库'");
            Run("OnInitTaskStart", "ArticleTypeInit");
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT COUNT(DISTINCT Name) FROM ArticlesType WHERE ParentId = 0 AND IsSystem = 1 AND Name IN ('文章库', '讨论区文章库', '学员文章库')")));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ArticlesType WHERE ParentId = 0 AND Name = '学员文章库'")));

            Run("OnInitTaskStart", "SmsInterfaceUpdate");
            Assert.True(Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageInterface")) >= 5);
        }

        // start-up: campaigns without actual dates take their planned ones; others keep theirs
        [Fact]
        public void TheCampaignDateRepairFillsOnlyMissingActualDates()
        {
            var open = Convert.ToInt64(Sql("INSERT INTO MarketCampaign (PlannedStartTime, PlannedEndTime, InRecycleBin) VALUES ('2031-01-02', '2031-02-03', 0); SELECT LAST_INSERT_ID();"));
            var done = Convert.ToInt64(Sql("INSERT INTO MarketCampaign (PlannedStartTime, PlannedEndTime, ActualStartTime, ActualEndTime, InRecycleBin) VALUES ('2031-01-02', '2031-02-03', '2031-01-05', '2031-02-09', 0); SELECT LAST_INSERT_ID();"));
            Run("OnInitTaskStart", "MarketCampaignUpdate");
            Assert.Equal("2031-01-02|2031-02-03", Convert.ToString(Sql("SELECT CONCAT(DATE(ActualStartTime), '|', DATE(ActualEndTime)) FROM MarketCampaign WHERE Id = @p0", open)));
            Assert.Equal("2031-01-05|2031-02-09", Convert.ToString(Sql("SELECT CONCAT(DATE(ActualStartTime), '|', DATE(ActualEndTime)) FROM MarketCampaign WHERE Id = @p0", done)));
        }

        // half-hourly: signed customers of a shared pool not visited for the recovery days plus the
        // visit interval (of the first customer setting) go to the centre-expert pool
        [Fact]
        public void LongUnvisitedSignedCustomersAreRecoveredToTheCentreExpertPool()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var made = Convert.ToInt64(Sql("SELECT COUNT(*) FROM SettingCustomer")) == 0;
            if (made)
            {
                Sql("INSERT INTO SettingCustomer (Version, IsAutoRelease, InRecycleBin) VALUES (0, 0, 0)");
            }
            var first = Convert.ToInt64(Sql("SELECT MIN(Id) FROM SettingCustomer"));
            var kept = Convert.ToString(Sql("SELECT CONCAT(IFNULL(NoVisitRecoveryDays, ''), '|', IFNULL(CustomerVisitInterval, '')) FROM SettingCustomer WHERE Id = @p0", first));
            Sql("UPDATE SettingCustomer SET NoVisitRecoveryDays = 30, CustomerVisitInterval = 7 WHERE Id = @p0", first);
            try
            {
                Sql("INSERT INTO Customer (Name, Owner, OwnerType, FirstSign, LastVisit, InRecycleBin) VALUES " +
                    "(@p0, 1, 1, NOW() - INTERVAL 90 DAY, NOW() - INTERVAL 40 DAY, 0), (@p1, 1, 1, NOW() - INTERVAL 90 DAY, NOW() - INTERVAL 20 DAY, 0), (@p2, 1, 0, NOW() - INTERVAL 90 DAY, NOW() - INTERVAL 40 DAY, 0)", "a" + tag, "b" + tag, "c" + tag);
                Run("OnBackgroundServicesStart", "CenterExpertBackgroundServices");
                Assert.Equal("a2,b1,c0", Convert.ToString(Sql("SELECT GROUP_CONCAT(CONCAT(LEFT(Name, 1), OwnerType) ORDER BY Name) FROM Customer WHERE Name IN (@p0, @p1, @p2)", "a" + tag, "b" + tag, "c" + tag)));
            }
            finally
            {
                var parts = kept.Split('|');
                Sql("UPDATE SettingCustomer SET NoVisitRecoveryDays = @p0, CustomerVisitInterval = @p1 WHERE Id = @p2",
                    parts[0] != "" ? (object)parts[0] : DBNull.Value, parts[1] != "" ? (object)parts[1] : DBNull.Value, first);
                if (made)
                {
                    Sql("DELETE FROM SettingCustomer WHERE Id = @p0", first);
                }
            }
        }

        // half-hourly: unsigned customers past the protection days of the newest customer setting go
        // to the public pool; customers still protected or signed stay with their owner
        [Fact]
        public void TheReleaseServiceMovesUnsignedCustomersPastTheirProtectionToThePublicPool()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var setting = Convert.ToInt64(Sql("INSERT INTO SettingCustomer (Version, IsAutoRelease, CustomerProtectDays, InRecycleBin) SELECT IFNULL(MAX(Version), 0) + 1, 1, 30, 0 FROM SettingCustomer; SELECT LAST_INSERT_ID();"));
            try
            {
                Sql("INSERT INTO Customer (Name, Owner, OwnerType, IwCountTime, FirstSign, InRecycleBin) VALUES " +
                    "(@p0, 1, 0, NOW() - INTERVAL 60 DAY, NULL, 0), (@p1, 1, 0, NOW() - INTERVAL 5 DAY, NULL, 0), (@p2, 1, 0, NOW() - INTERVAL 60 DAY, NOW(), 0)", "a" + tag, "b" + tag, "c" + tag);
                Run("OnBackgroundServicesStart", "InternationalBackgroundServices");
                Assert.Equal(DBNull.Value, Sql("SELECT Owner FROM Customer WHERE Name = @p0", "a" + tag));
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM InternationalWaters w JOIN Customer c ON c.Id = w.Customer WHERE c.Name = @p0 AND w.FormerOwner = 1", "a" + tag)));
                Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name IN (@p0, @p1) AND Owner = 1", "b" + tag, "c" + tag)));
            }
            finally
            {
                Sql("DELETE FROM SettingCustomer WHERE Id = @p0", setting);
            }
        }

        // half-hourly: opportunities past their signing date are removed unless already won or
        // dropped; contracts past their end date are done at the last stage unless done or stopped
        [Fact]
        public void ExpiredOpportunitiesAreRemovedAndExpiredContractsDoneUnlessClosed()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Sql("INSERT INTO SalesOpportunities (Title, ExpectSigningDate, State, InRecycleBin) VALUES (@p0, NOW() - INTERVAL 1 DAY, 1, 0), (@p0, NOW() - INTERVAL 1 DAY, 10302, 0), (@p0, NOW() + INTERVAL 9 DAY, 1, 0)", tag);
            Sql("INSERT INTO Contract (ContractName, EndDate, State, InRecycleBin) VALUES (@p0, NOW() - INTERVAL 1 DAY, 1, 0), (@p0, NOW() - INTERVAL 1 DAY, 112003, 0), (@p0, NOW() + INTERVAL 9 DAY, 1, 0)", tag);
            Run("OnBackgroundServicesStart", "AutoCheckExpireSales");
            Run("OnBackgroundServicesStart", "AutoCheckDoneContract");
            Assert.Equal("10302,1", Convert.ToString(Sql("SELECT GROUP_CONCAT(State ORDER BY State DESC) FROM SalesOpportunities WHERE Title = @p0", tag)));
            Assert.Equal("112003,112002,1", Convert.ToString(Sql("SELECT GROUP_CONCAT(State ORDER BY State DESC) FROM Contract WHERE ContractName = @p0", tag)));
            Assert.Equal(112013L, Convert.ToInt64(Sql("SELECT CurrentStage FROM Contract WHERE ContractName = @p0 AND State = 112002", tag)));
        }

        // half-hourly: the action log keeps the retention days (30 by default); the licence check
        // asks the licence server, which refuses, and the site stays refused
        [Fact]
        public void OldLogsAreRemovedAndTheLicenceCheckLeavesTheStateAsItIs()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Logs (LogDate, Type, ActionDescription, UserId, InRecycleBin) VALUES (NOW() - INTERVAL 400 DAY, 0, @p0, 0, 0), (NOW(), 0, @p0, 0, 0)", tag);
            Run("OnBackgroundServicesStart", "RemoveSysLog");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE ActionDescription = @p0 AND LogDate > NOW() - INTERVAL 1 DAY", tag)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE ActionDescription = @p0 AND LogDate < NOW() - INTERVAL 1 DAY", tag)));

            Run("OnBackgroundServicesStart", "LicenseCertCheck");
            Assert.Equal("/Home/NoLicense", _site.Installed.Get("/Home/Index").Location);
        }

        // half-hourly: with the clean-up on (site settings) and today within its day, the location
        // track of former months is removed and this month's kept
        [Fact]
        public void TheLocationTrackOfFormerMonthsIsRemovedWhenTheSiteSettingsSaySo()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = Sql("SELECT MIN(Id) FROM Golbal");
            var key = id is DBNull ? "" : "globals[0].Id=" + id + "&";
            Sql("INSERT INTO UserTrack (Lat, Lng, IP, AddTime, InRecycleBin) VALUES (1, 1, @p0, NOW() - INTERVAL 40 DAY, 0), (1, 1, @p0, NOW(), 0)", tag);
            try
            {
                Post("/Settings/SiteGolbal", key + "globals[0].IsClearUserTrack=true&globals[0].HeadquartersTime=31");
                Run("OnBackgroundServicesStart", "RemoveUserTrack");
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM UserTrack WHERE IP = @p0", tag)));
            }
            finally
            {
                Post("/Settings/SiteGolbal", "globals[0].Id=" + Sql("SELECT MIN(Id) FROM Golbal") + "&globals[0].IsClearUserTrack=false");
            }
        }

        // every action carrying SysLogFilter is queued and written to the log in batches of ten
        [Fact]
        public void ActionsAreWrittenToTheActionLogInBatches()
        {
            var session = SignInPlainUser();
            var name = (string)Sql("SELECT FullName FROM `User` WHERE Id = @p0", PlainUserId);
            for (var i = 0; i < 20; i++)
            {
                new Answer(_site.Installed.Request("GET", "/Mobile/SiteGolbal", "", "", new[] { session }, true));
            }
            long written = 0;
            for (var i = 0; i < 50 && written < 10; i++)
            {
                Thread.Sleep(100);
                written = Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE UserId = @p0 AND UserName = @p1 AND ActionDescription = '查看系统全局设置'", PlainUserId, name));
            }
            Assert.True(written >= 10 && written <= 20);
        }
    }
}
