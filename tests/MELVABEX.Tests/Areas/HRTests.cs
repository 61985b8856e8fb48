using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The HR jobs (HRController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class HRTests : SignedInTest
    {
        public HRTests(SiteFixture site)
            : base(site)
        {
        }

        private static long AdminId()
        {
            return Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
        }

        [Fact]
        public void HRPlansAreListedByTitleKeywordWithoutRecycledOnesAndAddedPlansAreStored()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO HRPlan (Title, InRecycleBin) VALUES (@p0, 0), (@p1, 0), (@p0, 1)", tag + "a", tag + "b");
            var list = Get("/HR/Planning", "keyword=" + tag);
            Assert.True((bool)list.Json("Result"));
            var titles = ((JArray)list.Json("Data")["Source"]).Select(p => (string)p["Title"]).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { tag + "a", tag + "b" }, titles);

            var add = Post("/HR/PlanningAdd", "Title=" + tag + "c");
            Assert.True((bool)add.Json("Result"));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT AddUser FROM HRPlan WHERE Title = @p0", tag + "c")));
        }

        [Fact]
        public void RecruitmentPlansAreListedAndDeletingMovesThemToTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO RecruitmentApply (Title, InRecycleBin) VALUES (@p0, 0), (@p0, 0)", tag);
            var list = Get("/HR/Recruitment", "keyword=" + tag);
            Assert.True((bool)list.Json("Result"));
            var rows = (JArray)list.Json("Data")["Source"];
            Assert.Equal(2, rows.Count);

            var id = (long)rows[0]["Id"];
            Assert.True((bool)Post("/HR/RecruitmentDel", "id=" + id + "&Id=" + id).Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM RecruitmentApply WHERE Id = @p0", id)));
            Assert.Single((JArray)Get("/HR/Recruitment", "keyword=" + tag).Json("Data")["Source"]);
        }

        [Fact]
        public void TheResumeStoreListsTheStoredResumesOfTheKeywordThatAreNotEmployeesYet()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql(@"INSERT INTO Resume (Name, State, IsEmployee, IsArchived, InRecycleBin) VALUES
                  (@p0, 2, 0, 0, 0), (@p0, 2, 0, 0, 0), (@p0, 2, 1, 0, 0), (@p0, 3, 0, 0, 0), (@p0, 2, 0, 0, 1)", tag);
            var store = Get("/HR/ResumeStore", "keyword=" + tag);
            Assert.True((bool)store.Json("Result"));
            Assert.Equal(2, (int)store.Json("Data")["RecordTotal"]);
            Assert.Single((JArray)Get("/HR/ResumePlan", "keyword=" + tag).Json("Data")["Source"]);
            Assert.Equal(0, (int)Get("/HR/ResumeStore", "keyword=" + tag + "&sex=1").Json("Data")["RecordTotal"]);
        }

        [Fact]
        public void InterviewReviewsAddUpToTheResumesScoreAndADeletedReviewLeavesIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Resume (Name, State, IsEmployee, IsArchived, InRecycleBin) VALUES (@p0, 1, 0, 0, 0)", tag);
            var resume = Convert.ToInt64(Sql("SELECT Id FROM Resume WHERE Name = @p0", tag));
            Assert.True((bool)Post("/HR/ResumeInterviewAdd", "ResumeId=" + resume + "&Score=3").Json("Result"));
            Assert.True((bool)Post("/HR/ResumeInterviewAdd", "ResumeId=" + resume + "&Score=4").Json("Result"));
            Assert.Equal(7m, Convert.ToDecimal(Sql("SELECT Score FROM Resume WHERE Id = @p0", resume)));
            var reviews = (JArray)Get("/HR/ResumeInterview", "resumeid=" + resume).Json("Data");
            Assert.Equal(2, reviews.Count);

            var firstId = Convert.ToInt64(Sql("SELECT MIN(Id) FROM Interview WHERE ResumeId = @p0", resume));
            Assert.True((bool)Post("/HR/ResumeInterviewDel", "id=" + firstId + "&Id=" + firstId + "&ResumeId=" + resume).Json("Result"));
            Assert.Equal(4m, Convert.ToDecimal(Sql("SELECT Score FROM Resume WHERE Id = @p0", resume)));
        }

        [Fact]
        public void TrainingPlansAreAddedAndListedBySubject()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.True((bool)Post("/HR/TrainPlanAdd", "Subject=" + tag + "a").Json("Result"));
            Sql("INSERT INTO TrainingProgram (Subject, InRecycleBin) VALUES (@p0, 0), (@p0, 1)", tag + "b");
            var list = Get("/HR/TrainPlan", "keyword=" + tag);
            Assert.True((bool)list.Json("Result"));
            var subjects = ((JArray)list.Json("Data")["Source"]).Select(p => (string)p["Subject"]).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { tag + "a", tag + "b" }, subjects);
        }

        [Fact]
        public void ArchivesAreAddedOnceEachFileNumberAndDeletedIntoTheRecycleBin()
        {
            var number = Guid.NewGuid().ToString("N");
            var add = Post("/HR/ArchiveAdd", "Name=" + number + "&FileNumber=" + number);
            Assert.True((bool)add.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE FileNumber = @p0", number));

            var again = Post("/HR/ArchiveAdd", "Name=x&FileNumber=" + number);
            Assert.False((bool)again.Json("Result"));
            Assert.Equal("档案编号已存在", (string)again.Json("Message"));

            Assert.True((bool)Get("/HR/ArchiveDelete", "id=" + id).Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM EmployeeArchive WHERE Id = @p0", id)));
        }

        [Fact]
        public void APostChangeMovesTheAccountAndTheArchiveToTheNewDepartmentAndPost()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0)", tag);
            var group = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", tag));
            Sql("INSERT INTO Post (Name, InRecycleBin) VALUES (@p0, 0)", tag);
            var post = Convert.ToInt64(Sql("SELECT Id FROM Post WHERE Name = @p0", tag));
            Sql("INSERT INTO `User` (UserName, FullName, InRecycleBin) VALUES (@p0, @p0, 0)", tag);
            var user = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = @p0", tag));
            Sql("INSERT INTO EmployeeArchive (Name, FileNumber, DepartmentId, InRecycleBin) VALUES (@p0, @p0, @p1, 0)", tag, user);

            var change = Post("/HR/PostChangeAdd", "EmployeeId=" + user + "&NewDepartmentId=" + group + "&NewPostId=" + post + "&Reason=" + tag);
            Assert.True((bool)change.Json("Result"));
            Assert.Equal(group, Convert.ToInt64(Sql("SELECT `Group` FROM `User` WHERE Id = @p0", user)));
            Assert.Equal(post, Convert.ToInt64(Sql("SELECT PositionId FROM `User` WHERE Id = @p0", user)));
            Assert.Equal(tag, (string)Sql("SELECT GroupName FROM EmployeeArchive WHERE FileNumber = @p0", tag));
            Assert.Equal(tag, (string)Sql("SELECT PostName FROM EmployeeArchive WHERE FileNumber = @p0", tag));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM PostChange WHERE Reason = @p0", tag)));
        }

        [Fact]
        public void PointsAreAddedToAndDeductedFromTheEmployeesBalance()
        {
            var number = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO EmployeeArchive (Name, FileNumber, InRecycleBin) VALUES (@p0, @p0, 0)", number);
            var id = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE FileNumber = @p0", number));

            Assert.True((bool)Post("/HR/IntegralAdd", "EmployeeId=" + id + "&IntegralNumber=3&Type=加分").Json("Result"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT Integral FROM EmployeeArchive WHERE Id = @p0", id)));
            Assert.True((bool)Post("/HR/IntegralAdd", "EmployeeId=" + id + "&IntegralNumber=5&Type=扣分").Json("Result"));
            Assert.Equal(-2, Convert.ToInt32(Sql("SELECT Integral FROM EmployeeArchive WHERE Id = @p0", id)));
            // Any other type leaves the balance as it is.
            Post("/HR/IntegralAdd", "EmployeeId=" + id + "&IntegralNumber=5&Type=other");
            Assert.Equal(-2, Convert.ToInt32(Sql("SELECT Integral FROM EmployeeArchive WHERE Id = @p0", id)));
        }

        [Fact]
        public void ACheckInSignsInOnceThenSignsOutAndAnUnknownStatusIsRefused()
        {
            var admin = AdminId();
            Sql("UPDATE CheckIn SET InRecycleBin = 1 WHERE AddBy = @p0", admin);
            var now = DateTime.Now;
            var weekDay = ((int)now.DayOfWeek).ToString();
            Sql(@"INSERT INTO CheckInConfig (WeekDays, InRecycleBin, ValidStartHour, ValidStartMinute, ValidEndHour, ValidEndMinute,
                    WorkStartHour, WorkStartMinute, WorkEndHour, WorkEndMinute, SignEndHour, SignEndMinute, LeaveHour, LeaveMinute)
                  VALUES (@p0, 0, @p1, 0, 23, 59, @p1, 0, 23, 59, 23, 59, 0, 0)", weekDay, now.Hour);

            var signIn = Post("/HR/CheckInAdd", "Status=签到");
            Assert.True((bool)signIn.Json("Result"));
            Assert.Equal("正常", (string)Sql("SELECT Status FROM CheckIn WHERE AddBy = @p0 AND InRecycleBin = 0", admin));
            Assert.False((bool)Post("/HR/CheckInAdd", "Status=签到").Json("Result"));

            var signOut = Post("/HR/CheckInAdd", "Status=签退");
            Assert.True((bool)signOut.Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM CheckIn WHERE AddBy = @p0 AND InRecycleBin = 0 AND IsCheckOut = 1", admin)));

            var other = Post("/HR/CheckInAdd", "Status=other");
            Assert.False((bool)other.Json("Result"));
            Assert.Equal("other", (string)other.Json("Message"));
            Sql("UPDATE CheckIn SET InRecycleBin = 1 WHERE AddBy = @p0", admin);
            Sql("UPDATE CheckInConfig SET InRecycleBin = 1 WHERE WeekDays = @p0 AND ValidStartHour = @p1", weekDay, now.Hour);
        }

        // Training records join the first record's plan
        [Fact]
        public void TrainingRecordsJoinTheFirstRecordsPlanAndAreDeletedAndARightIsNeeded()
        {
            var tag = Guid.NewGuid().ToString("N");
            var plan = Convert.ToInt64(Sql("INSERT INTO TrainingProgram (Subject, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var add = Post("/HR/TrainRecordAdd", "TrainRecord[0].EmployeeId=11&TrainRecord[0].TrainingProgram.Id=" + plan + "&TrainRecord[1].EmployeeId=12&TrainRecord[1].TrainingProgram.Id=0");
            Assert.True((bool)add.Json("Result"));

            // The list (HR/TrainRecord) hands the serializer every User entity beside the page, whose collections lead
            // back to it (User.Posts, Post.Users), so it is not requested here.
            Assert.Equal("11,12", Convert.ToString(Sql("SELECT GROUP_CONCAT(EmployeeId ORDER BY EmployeeId) FROM TrainedRecord WHERE TrainingProgram = @p0", plan)));
            var one = Convert.ToInt64(Sql("SELECT MIN(Id) FROM TrainedRecord WHERE TrainingProgram = @p0", plan));
            Assert.True((bool)Post("/HR/TrainRecordDel", "id=" + one + "&Id=" + one).Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM TrainedRecord WHERE TrainingProgram = @p0", plan)));

            var refused = PostAs(SignInPlainUser(), "/HR/TrainRecordAdd", "TrainRecord[0].EmployeeId=13&TrainRecord[0].TrainingProgram.Id=" + plan);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("非常抱歉，您没有操作权限", (string)refused.Json("Message"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM TrainedRecord WHERE TrainingProgram = @p0", plan)));
        }

        [Fact]
        public void TheTrainingDictionariesAreSplitByTheirCodes()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql(@"INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin, Code) VALUES
                  (0, @p0, 2, 1, 0, 0, 'TrainPlanSex'), (0, @p1, 1, 1, 0, 0, 'TrainPlanSex'), (0, @p2, 1, 1, 0, 0, 'TrainPlanType'), (0, @p3, 1, 1, 0, 1, 'TrainPlanSex')",
                tag + "m", tag + "f", tag + "t", tag + "x");
            var data = Get("/HR/TrainPlanDictData").Json("Data");
            Assert.Equal(new[] { tag + "f", tag + "m" }, ((JArray)data["sex"]).Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)).ToArray());
            Assert.Equal(new[] { tag + "t" }, ((JArray)data["type"]).Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)).ToArray());
        }

        // Labour contracts are added and edited, and the next contract code counts this month's contracts
        [Fact]
        public void LabourContractsAreAddedAndEditedAndTheNextCodeCountsThisMonthsContracts()
        {
            var tag = Guid.NewGuid().ToString("N");
            var month = DateTime.Now.ToString("yyyyMM");
            Assert.True((bool)Post("/HR/LabourContractAdd", "Title=" + tag + "&No=HT" + month + tag).Json("Result"));
            Assert.True((bool)Post("/HR/LabourContractAdd", "Title=" + tag + "&No=HT" + month + tag + "b").Json("Result"));
            var count = Convert.ToInt32(Sql("SELECT COUNT(*) FROM LabourContract WHERE No LIKE @p0", "%" + month + "%"));
            Assert.Equal("HT" + month + (count + 1).ToString().PadLeft(4, '0'), (string)Get("/HR/GetContractAutoCode", "prdfix=HT").Json("Data")["data"]);

            var id = Convert.ToInt64(Sql("SELECT MIN(Id) FROM LabourContract WHERE Title = @p0", tag));
            Assert.True((bool)Post("/HR/LabourContractUpdate", "id=" + id + "&Id=" + id + "&Title=" + tag + "x&No=HT" + month + tag).Json("Result"));
            Assert.Equal(tag + "x", (string)Sql("SELECT Title FROM LabourContract WHERE Id = @p0", id));
        }

        [Fact]
        public void TheEmployeeAnalysisRefusesAnUnknownEmployeeAndPeriodTypeAndItsSqlServerStatementsFailHere()
        {
            var tag = Guid.NewGuid().ToString("N");
            var range = "&userTwoId=0&bTime=2026-01-01&eTime=2026-12-31&sTime=2025-01-01&dTime=2025-12-31&dateType2=0&compare=false&showNumder=0";
            Assert.Equal("无此记录、无权限", (string)Get("/HR/ArchiveAnalysis", "userOneId=-1&dateType=0" + range).Json("Message"));
            var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, InRecycleBin) VALUES (@p0, @p0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("时间类型错误", (string)Get("/HR/ArchiveAnalysis", "userOneId=" + archive + "&dateType=9" + range).Json("Message"));
            // A known period builds SQL Server's statements ("[Time]", "CONVERT(VARCHAR(10), ...)"); MariaDB refuses them.
            var analysis = Get("/HR/ArchiveAnalysis", "userOneId=" + archive + "&dateType=1" + range);
            Assert.Contains("系统错误", analysis.Body);
        }

        // A department's archive tree holds it and the departments under it, with the archives of their posts
        [Fact]
        public void ADepartmentsArchiveTreeHoldsItAndItsChildrenWithTheirPostsArchives()
        {
            var tag = Uid();
            var dept = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "d"));
            var child = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, ParentId, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID()", tag + "c", dept));
            Sql("INSERT INTO `Group` (Name, ParentId, InRecycleBin) VALUES (@p0, @p1, 1), (@p2, NULL, 0)", tag + "r", dept, tag + "o");
            var post = Convert.ToInt64(Sql("INSERT INTO Post (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID()", tag + "p"));
            Sql("INSERT INTO GroupPost (GroupId, PostId) VALUES (@p0, @p1)", child, post);
            Sql("INSERT INTO EmployeeArchive (Name, FileNumber, PostionId, InRecycleBin) VALUES (@p0, @p0, @p1, 0)", tag + "a", post);
            try
            {
                var groups = (JArray)Get("/HR/GetGroupPostArchive", "id=" + dept).Json("Data")["data"];
                Assert.Equal(new[] { tag + "c", tag + "d" }, groups.Select(g => (string)g["Name"]).OrderBy(n => n));
                Assert.Equal(tag + "a", (string)groups.Single(g => (string)g["Name"] == tag + "c")["Posts"].Single()["Users"].Single()["UserName"]);
            }
            finally
            {
                Sql("DELETE FROM GroupPost WHERE GroupId = @p0", child);
            }
        }

        // Rewards move the employee's points by their effect, and deleting one takes its points back
        [Fact]
        public void RewardsMoveTheEmployeesPointsByTheirEffectAndDeletingOneTakesThemBack()
        {
            var tag = Guid.NewGuid().ToString("N");
            var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, InRecycleBin) VALUES (@p0, @p0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.True((bool)Post("/HR/RewardAdd", "Name=" + tag + "&EmployeeId=" + archive + "&RewardNumber=5&IntegralAffect=1").Json("Result"));
            Assert.True((bool)Post("/HR/RewardAdd", "Name=" + tag + "&EmployeeId=" + archive + "&RewardNumber=2&IntegralAffect=-1").Json("Result"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT Integral FROM EmployeeArchive WHERE Id = @p0", archive)));
            var first = Convert.ToInt64(Sql("SELECT MIN(Id) FROM Reward WHERE Name = @p0", tag));
            Assert.Equal(5, Convert.ToInt32(Sql("SELECT IntegralNumber FROM Integral WHERE SourceId = @p0 AND IntegralSource = 'n'", first)));

            Assert.True((bool)Post("/HR/RewardDelete", "id=" + first + "&Id=" + first).Json("Result"));
            Assert.Equal(-2, Convert.ToInt32(Sql("SELECT Integral FROM EmployeeArchive WHERE Id = @p0", archive)));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM Reward WHERE Id = @p0", first)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Integral WHERE SourceId = @p0 AND IntegralSource = 'n'", first)));
        }

        // A leave update puts the posted fields onto the archive and stores them; a value that doesn't convert fails
        [Fact]
        public void ALeaveUpdateStoresThePostedFieldsOnTheArchiveAndAWrongNumberIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO EmployeeArchive (Name, FileNumber, Status, InRecycleBin) VALUES (@p0, @p0, 1, 0)", tag);
            var id = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE FileNumber = @p0", tag));

            var update = Post("/HR/UpdateEmployeeLeaveHandle", "id=" + id + "&Status=2&Mobile=" + tag.Substring(0, 11));
            Assert.True((bool)update.Json("Result"));
            Assert.Equal(2, (int)update.Json("Data")["Status"]);
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT Status FROM EmployeeArchive WHERE Id = @p0", id)));
            Assert.Equal(tag.Substring(0, 11), (string)Sql("SELECT Mobile FROM EmployeeArchive WHERE Id = @p0", id));
            // The group is posted as its id and stored as the archive's department.
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Level, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag));
            Assert.True((bool)Post("/HR/UpdateEmployeeLeaveHandle", "id=" + id + "&group=" + group).Json("Result"));
            Assert.Equal(group, Convert.ToInt64(Sql("SELECT GroupId FROM EmployeeArchive WHERE Id = @p0", id)));

            var wrong = Post("/HR/UpdateEmployeeLeaveHandle", "id=" + id + "&Status=x");
            Assert.False((bool)wrong.Json("Result"));
            Assert.Equal("Status", (string)wrong.Json("Message"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT Status FROM EmployeeArchive WHERE Id = @p0", id)));
        }

        // The leave form names a known group and leaves an unknown one as posted
        [Fact]
        public void TheLeaveFormNamesAKnownGroupAndLeavesAnUnknownOneAsPosted()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0)", tag);
            var group = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", tag));

            var known = Post("/HR/LeaveHandle", "group=" + group + "&reason=" + tag);
            Assert.True((bool)known.Json("Result"));
            Assert.Equal(tag, (string)known.Json("Data")["group"]["title"]);
            Assert.Equal(group, (long)known.Json("Data")["group"]["value"]);
            Assert.Equal(tag, (string)known.Json("Data")["reason"]);

            var unknown = Post("/HR/LeaveHandle", "group=-" + group);
            Assert.Equal("-" + group, (string)unknown.Json("Data")["group"]);
        }

        [Fact]
        public void TheHRDeskAndTheLocationTrackAnswerWithTheProgramsErrorForTheirSqlServerAndHiddenSql()
        {
            var desk = Get("/HR/Index");
            // The desk's statements are SQL Server's ("select top 5 ..."); MariaDB refuses them.
            Assert.Contains("系统错误", desk.Body);
            Assert.Contains("5 L.Id,L.Title", desk.Body);
            var track = Get("/HR/UserTrack");
            // The track's statement is made of hidden strings, which stand in as their ids.
            Assert.Contains("系统错误", track.Body);
            Assert.Contains("90616", track.Body);
        }

        [Fact]
        public void CommunicationRecordsAreStoredWithTheirInputerListedAndDeletedToTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            var form = "EmployeeId=7&Time=2026-01-02&Place=" + tag + "&PersonInCharge=p&Subject=s&Target=t&Content=";
            Assert.True((bool)Post("/HR/AddCommunication", form + "a").Json("Result"));
            Assert.True((bool)Post("/HR/AddCommunication", form + "b").Json("Result"));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT MAX(InputerId) FROM Communication WHERE Place = @p0", tag)));
            var rows = ((JArray)Get("/HR/GetCommunications").Json("Data")).Where(r => (string)r["Place"] == tag).ToArray();
            Assert.Equal(new[] { "a", "b" }, rows.Select(r => (string)r["Content"]).OrderBy(c => c).ToArray());

            var id = (long)rows.First(r => (string)r["Content"] == "a")["Id"];
            // The record's id is read under a hidden key, which stands in as its id.
            Assert.True((bool)Post("/HR/UpdateCommunication", "295265=" + id + "&Content=c").Json("Result"));
            Assert.True((bool)Post("/HR/DelCommunication", "295415=" + id).Json("Result"));
            Assert.Equal("c", (string)Sql("SELECT Content FROM Communication WHERE Id = @p0", id));
            Assert.Single(((JArray)Get("/HR/GetCommunications").Json("Data")).Where(r => (string)r["Place"] == tag));
        }

        [Fact]
        public void ACommunicationRecordWithoutAPlaceIsRefusedWithTheValidatorsMessage()
        {
            var tag = Guid.NewGuid().ToString("N");
            var answer = Post("/HR/AddCommunication", "EmployeeId=7&Time=2026-01-02&PersonInCharge=p&Subject=" + tag + "&Target=t&Content=c");
            Assert.False((bool)answer.Json("Result"));
            Assert.Contains("请选择沟通地点", (string)answer.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Communication WHERE Subject = @p0", tag)));
        }

        [Fact]
        public void AddedResumesAreUncheckedAndTheInputersAndAreEditedAndDeletedByTheirHiddenKeys()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.True((bool)Post("/HR/AddResume", "Name=" + tag + "&Position=a").Json("Result"));
            Assert.True((bool)Post("/HR/AddResume", "Name=" + tag + "&Position=b").Json("Result"));
            var first = Convert.ToInt64(Sql("SELECT Id FROM Resume WHERE Name = @p0 AND Position = 'a'", tag));
            var second = Convert.ToInt64(Sql("SELECT Id FROM Resume WHERE Name = @p0 AND Position = 'b'", tag));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Resume WHERE Name = @p0 AND checkstate = '未检查' AND User = @p1", tag, AdminId())));

            Assert.True((bool)Post("/HR/UpdateResume", "89468=" + first + "&Position=c").Json("Result"));
            Assert.True((bool)Post("/HR/DelResume", "57409=" + second).Json("Result"));
            Assert.Equal("c", (string)Sql("SELECT Position FROM Resume WHERE Id = @p0", first));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM Resume WHERE Id = @p0", second)));
        }

        /// <summary>Posts an outside résumé's fields with one attachment as multipart/form-data in a session.</summary>
        private Answer PostOutsideResume(string session, string name, string sex)
        {
            const string boundary = "----hrtest";
            var body = string.Concat(new[] { "resumename", "sex", "simphone", "email", "position", "workphone" }.Select(f =>
                "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f + "\"\r\n\r\n" + (f == "resumename" ? name : f == "sex" ? sex : f) + "\r\n"))
                + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"cv.txt\"\r\nContent-Type: text/plain\r\n\r\n" + name + "\r\n"
                + "--" + boundary + "--\r\n";
            return new Answer(_site.Installed.Request("POST", "/HR/AddOutsideResume", "", body, new[] { session, "Content-Type: multipart/form-data; boundary=" + boundary }, true));
        }

        [Fact]
        public void OutsideResumesAreStoredWithTheirAttachmentAndANameTwiceIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.True((bool)PostOutsideResume(_session, tag + "a", "1").Json("Result"));
            Assert.True((bool)PostOutsideResume(_session, tag + "b", "0").Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT Sex FROM OutsideResume WHERE ResumeName = @p0", tag + "a")));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT Sex FROM OutsideResume WHERE ResumeName = @p0", tag + "b")));
            Assert.Contains("Uploads", (string)Sql("SELECT maliyou FROM OutsideResume WHERE ResumeName = @p0", tag + "a"));

            var again = PostOutsideResume(_session, tag + "a", "1");
            Assert.False((bool)again.Json("Result"));
            Assert.Equal("简历已存在，请勿重复添加", (string)again.Json("Message"));
        }

        /// <summary>A department under the given ancestors (their ids, outermost first); gives its id.</summary>
        private static long GroupUnder(string name, params long[] ancestors)
        {
            var id = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Level, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", name, ancestors.Length));
            foreach (var parent in ancestors.Concat(new[] { id }))
            {
                Sql("INSERT INTO GroupParents (group_key, id) VALUES (@p0, @p1)", id, parent);
            }
            if (ancestors.Length > 0)
            {
                Sql("UPDATE `Group` SET ParentId = @p1 WHERE Id = @p0", id, ancestors.Last());
            }
            return id;
        }

        /// <summary>An employee posted to HR/CreateEmployee: a new account, a rank with its post and a staff type.</summary>
        private Answer CreateEmployee(string name, long group, out long user)
        {
            var rank = Convert.ToInt64(Sql("INSERT INTO `Rank` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", name + "r"));
            var post = Convert.ToInt64(Sql("INSERT INTO Post (Name, `Rank`, Sort, InRecycleBin) VALUES (@p0, @p1, 0, 0); SELECT LAST_INSERT_ID();", name + "p", rank));
            var staffType = Convert.ToInt64(Sql("INSERT INTO StaffType (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", name + "s"));
            user = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, InRecycleBin) VALUES (@p0, @p0, 1, 0); SELECT LAST_INSERT_ID();", name + "u"));
            return Post("/HR/CreateEmployee", "Name=" + name + "&IdCard=" + name + "&Mobile=139&group=" + group + "&rank=" + rank + "&post=" + post
                + "&stafftype=" + staffType + "&userId=" + user);
        }

        [Fact]
        public void CreatedEmployeesAreListedInTheTreeOfTheirDepartmentsWithTheFullDepartmentName()
        {
            var tag = Guid.NewGuid().ToString("N");
            var company = GroupUnder(tag + "c");
            var dept = GroupUnder(tag + "d", company);
            var team = GroupUnder(tag + "t", company, dept);
            long user;
            Assert.True((bool)CreateEmployee(tag + "a", team, out user).Json("success"));
            long other;
            Assert.True((bool)CreateEmployee(tag + "b", dept, out other).Json("success"));
            var archive = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE Name = @p0 AND UserId = @p1 AND GroupId = @p2", tag + "a", user, team));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmployeeArchiveUser WHERE EmployeeArchiveId = @p0 AND UserId = @p1", archive, user)));

            var rows = ((JArray)Post("/HR/EmployeeDataSource", "groupId=" + company).Json("Data")).Select(n => n["data"]).ToList();
            Assert.Equal(new[] { tag + "a", tag + "b" }, rows.Select(r => (string)r["name"]).OrderBy(n => n).ToArray());
            var a = rows.Single(r => (string)r["name"] == tag + "a");
            Assert.Equal(tag + "c > " + tag + "d > " + tag + "t", (string)a["departFullname"]);
            Assert.Equal(tag + "ap", (string)a["postname"]);
            Assert.Equal(tag + "as", (string)a["staffTypeName"]);
            Assert.Single((JArray)Post("/HR/EmployeeDataSource", "groupId=" + dept + "&postId=" + Sql("SELECT PostionId FROM EmployeeArchive WHERE Id = @p0", archive)).Json("Data"));

            var emp = Post("/HR/GetEmp", "id=" + archive).Json("content");
            Assert.Equal(tag + "t", (string)emp["department"]);
            Assert.Equal(dept, (long)emp["affiliatedorg"]);
            Assert.Equal(tag + "ar", (string)emp["rankname"]);
            Assert.Equal(tag + "au", (string)emp["account"]);

            var children = JArray.Parse(Post("/HR/OrgSelect", "groupId=" + dept).Body);
            Assert.Equal(new[] { dept, team }, children.Select(g => (long)g["id"]).OrderBy(i => i).ToArray());
            Assert.True((bool)children.Single(g => (long)g["id"] == dept)["hasChildren"]);
        }

        [Fact]
        public void AnEmployeeNeedsADepartmentAndAnAccountWithoutAnArchiveAndIsDeletedIntoTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            var noDept = Post("/HR/CreateEmployee", "Name=" + tag + "&group=");
            Assert.False((bool)noDept.Json("success"));
            Assert.Equal("部门不能为空！", (string)noDept.Json("msg"));

            var team = GroupUnder(tag + "t");
            Assert.Equal("不存在编号为0的职务！", (string)Post("/HR/CreateEmployee", "Name=" + tag + "&group=" + team).Json("msg"));
            long user;
            Assert.True((bool)CreateEmployee(tag, team, out user).Json("success"));
            var twice = Post("/HR/CreateEmployee", "Name=" + tag + "x&group=" + team + "&rank=" + Sql("SELECT RankId FROM EmployeeArchive WHERE UserId = @p0", user)
                + "&post=" + Sql("SELECT PostionId FROM EmployeeArchive WHERE UserId = @p0", user) + "&stafftype=" + Sql("SELECT StaffTypeId FROM EmployeeArchive WHERE UserId = @p0", user) + "&userId=" + user);
            Assert.False((bool)twice.Json("success"));
            Assert.Equal("User账户" + tag + "u已经绑定了用户档案！", (string)twice.Json("msg"));

            var archive = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE UserId = @p0", user));
            Assert.Equal("要删除的id必须指定，并且大于0！", (string)Post("/HR/DeleteEmployee", "empid=0").Json("msg"));
            Assert.True((bool)Post("/HR/DeleteEmployee", "empid=" + archive).Json("success"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM EmployeeArchive WHERE Id = @p0", archive)));
            var unknown = Convert.ToInt64(Sql("SELECT MAX(Id) + 1000 FROM EmployeeArchive"));
            Assert.Equal("不存在id为" + unknown + "的职工档案！", (string)Post("/HR/DeleteEmployee", "empid=" + unknown).Json("msg"));
        }

        [Fact]
        public void AnOutsideResumeIsRefusedToAMemberWithoutItsRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.False((bool)PostOutsideResume(SignInPlainUser(), tag, "1").Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM OutsideResume WHERE ResumeName = @p0", tag)));
            Assert.True((bool)PostOutsideResume(SignInPlainUser(6040105), tag, "1").Json("Result"));
        }

        // The month's attendance statistics list each employee's row of that month with his department and post
        [Fact]
        public void TheAttendanceStatisticsListTheEmployeesOfTheMonthWithTheirDepartmentAndPost()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var year = 3000 + new Random().Next(5000);
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Level, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "g"));
            var post = Convert.ToInt64(Sql("INSERT INTO Post (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID()", tag + "p"));
            foreach (var n in new[] { "a", "b" })
            {
                var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, IsDefault, GroupId, PostionId, InRecycleBin) VALUES (@p0, @p0, 0, @p1, @p2, 0); SELECT LAST_INSERT_ID()", tag + n, group, post));
                Sql("INSERT INTO AttendanceCount (EmployeeArchive, DepartmentId, Year, Month, WorkingDays, TotalBasicPay, InRecycleBin) VALUES (@p0, @p1, @p2, 7, 21, @p3, 0)", archive, group, year, n == "a" ? 3000 : 3500);
            }
            Sql("INSERT INTO AttendanceCount (EmployeeArchive, Year, Month, InRecycleBin) SELECT Id, @p0, 8, 0 FROM EmployeeArchive WHERE Name = @p1", year, tag + "a");

            var rows = JArray.Parse(Post("/HR/GenerateAttendanceStatistics", "YearValue=" + year + "&MonthValue=7").Body).OrderBy(r => (string)r["FullName"]).ToList();
            Assert.Equal(new[] { tag + "a", tag + "b" }, rows.Select(r => (string)r["LoginName"]));
            Assert.All(rows, r => Assert.Equal(tag + "g " + tag + "p", (string)r["DepartmentName"] + " " + (string)r["PositionName"]));
            Assert.Equal(new[] { 3000m, 3500m }, rows.Select(r => (decimal)r["TotalBasicPay"]));
            Assert.Empty(JArray.Parse(Post("/HR/GenerateAttendanceStatistics", "YearValue=" + year + "&MonthValue=9").Body));

            var dates = Get("/HR/GetQueryAttendanceDates");
            Assert.Equal("获取考勤信息成功", (string)dates.Json("Message"));
            Assert.Equal(12, dates.Json("Data")["monthListValues"].Count());
        }

        // The motivation factors' chart gives each mark's share of all satisfaction surveys
        [Fact]
        public void TheMotivationChartGivesEachMarksShareOfTheSurveys()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, IsDefault, InRecycleBin) VALUES (@p0, @p0, 0, 0); SELECT LAST_INSERT_ID()", tag));
            foreach (var mark in new[] { 1, 1, 4 })
            {
                Sql("INSERT INTO EstimateArchive (EmployeeArchive, Happily, Talent, Merit, Target, Base, Dev, Recognition, Overtime, PositionUp, Subsidy, Relationship, Atmosphere, Opportunity, InRecycleBin) VALUES (@p0, @p1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 0)", archive, mark);
            }
            var count = Convert.ToInt32(Sql("SELECT COUNT(*) FROM EstimateArchive"));
            var happy = Convert.ToInt32(Sql("SELECT COUNT(*) FROM EstimateArchive WHERE Happily = 1"));

            var chart = JObject.Parse(Post("/HR/MotivationFactorSatisfaction", "").Body);
            Assert.Equal(count, (int)chart["count"]);
            var shares = chart["series"][0]["data"].Select(v => (double)v).ToArray();
            Assert.Equal((double)happy / count, shares[0], 5);
            Assert.Equal(13, ((JArray)chart["datax1"]).Count);
        }

        // Personal data posted for an archive is saved onto the archive's user; an archive without a user is refused
        [Fact]
        public void PersonalDataIsSavedOntoTheArchivesUser()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            SignInPlainUser();
            var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, IsDefault, UserId, InRecycleBin) VALUES (@p0, @p0, 0, @p1, 0); SELECT LAST_INSERT_ID()", tag, PlainUserId));

            var saved = Post("/HR/UserInformation_Update__Form", "entityId=" + archive + "&Csrq=2000-01-01&User.FullName=" + tag + "&User.Email=" + tag + "@example.org");
            Assert.True((bool)saved.Json("Result"));
            Assert.Equal(tag + " " + tag + "@example.org", Sql("SELECT CONCAT(FullName, ' ', Email) FROM `User` WHERE Id = @p0", PlainUserId));

            var none = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, IsDefault, InRecycleBin) VALUES (@p0, @p0, 0, 0); SELECT LAST_INSERT_ID()", tag + "x"));
            Assert.Equal("档案不存在", (string)Post("/HR/UserInformation_Update__Form", "entityId=" + none + "&User.FullName=x").Json("Message"));
        }

        // Edits post a few fields of the stored archive, reward, training record or resume, the rest stay; details give the stored records
        [Fact]
        public void HREditsKeepTheFieldsNotPostedAndDetailsGiveTheStoredRecords()
        {
            var tag = Uid();
            var archive = Convert.ToInt64(Sql("INSERT INTO EmployeeArchive (Name, FileNumber, Mobile, IsDefault, InRecycleBin) VALUES (@p0, @p0, '139', 0, 0); SELECT LAST_INSERT_ID()", tag));
            Assert.Equal("139", (string)Get("/HR/ArchiveDetail", "id=" + archive).Json("Data")["Mobile"]);
            Post("/HR/ArchiveUpdate", "Id=" + archive + "&id=" + archive + "&Name=" + tag + "x");
            Assert.Equal(tag + "x" + tag + "139", Sql("SELECT CONCAT(Name, FileNumber, Mobile) FROM EmployeeArchive WHERE Id = @p0", archive));

            var reward = Convert.ToInt64(Sql("INSERT INTO Reward (Name, Comment, EmployeeName, InRecycleBin) VALUES (@p0, 'a', 'e', 0); SELECT LAST_INSERT_ID()", tag));
            Post("/HR/RewardUpdate", "Id=" + reward + "&id=" + reward + "&Comment=b");
            Assert.Equal(tag + "be", Sql("SELECT CONCAT(Name, Comment, EmployeeName) FROM Reward WHERE Id = @p0", reward));

            var program = Convert.ToInt64(Sql("INSERT INTO TrainingProgram (InRecycleBin) VALUES (0); SELECT LAST_INSERT_ID()"));
            var record = Convert.ToInt64(Sql("INSERT INTO TrainedRecord (EmployeeId, IsEstimate, InRecycleBin) VALUES (7, 0, 0); SELECT LAST_INSERT_ID()"));
            Post("/HR/TrainRecordUpdate", "Id=" + record + "&id=" + record + "&TrainingProgram.Id=" + program);
            Assert.Equal("7/" + program, Sql("SELECT CONCAT(EmployeeId, '/', TrainingProgram) FROM TrainedRecord WHERE Id = @p0", record));

            var resume = Convert.ToInt64(Sql("INSERT INTO Resume (Name, FileNumber, State, Teleplone, IsArchived, IsBack, IsEmployee, InRecycleBin) VALUES (@p0, 'f', 1, '138', 0, 0, 0, 0); SELECT LAST_INSERT_ID()", tag));
            Post("/HR/ResumeEditState", "Id=" + resume + "&id=" + resume + "&State=2");
            Assert.Equal(tag + "2138", Sql("SELECT CONCAT(Name, State, Teleplone) FROM Resume WHERE Id = @p0", resume));

            var plan = Convert.ToInt64(Sql("INSERT INTO HRPlan (Title, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag));
            Assert.Equal(tag, (string)Get("/HR/PlanningDetial", "id=" + plan).Json("Data")["Title"]);
        }

        private static string Uid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>Signs in a new member (named name) who is the staff member staff.</summary>
        private string SignInStaff(string staff, string name)
        {
            var user = "staff" + Uid().Substring(0, 10);
            var role = Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin) VALUES (@p0, '', 1, 0, NOW(), 0); SELECT LAST_INSERT_ID();", user));
            var id = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Name, Staff, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, AddTime, InRecycleBin) " +
                "VALUES (@p0, @p0, @p1, @p2, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p3, @p3, NOW(), 0); SELECT LAST_INSERT_ID();", user, name, staff, role));
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", id, role);
            return "Cookie: _MELVABEX_TK=" + _site.Installed.SignIn(user, "pw")[1];
        }

        private static string Enc(string text)
        {
            return Uri.EscapeDataString(text);
        }

        // The competition items are listed with the grid's filter on their name
        [Fact]
        public void CompetitionItemsAreListedByTheGridsNameFilter()
        {
            var tag = Uid();
            string a = Uid(), b = Uid();
            Sql("INSERT INTO GameType (Id, Name, OrderIndex, InRecycleBin) VALUES (@p0, @p1, 1, 0), (@p2, @p3, 2, 0), (@p4, 'other', 3, 0)", a, tag + "a", b, tag + "b", Uid());
            var list = Post("/HR/SpotItemsRootNodeList", "filters=" + Enc("[{\"field\":\"Name\",\"value\":\"" + tag + "\"}]"));
            Assert.True((bool)list.Json("success"));
            Assert.Equal(new[] { a + " " + tag + "a", b + " " + tag + "b" }, list.Json("data").Select(i => (string)i["id"] + " " + (string)i["text"]).OrderBy(t => t.Substring(33)).ToArray());
        }

        // A department's tree holds its departments below it, in their order
        [Fact]
        public void TheDepartmentTreeHoldsTheDepartmentsBelowTheChosenOne()
        {
            string top = Uid(), b = Uid(), c = Uid();
            Sql("INSERT INTO SectDepartment (Id, Name, ParentId, OrderIndex, InRecycleBin) VALUES (@p0, 'top', '-1', 0, 0), (@p1, 'b', @p0, 2, 0), (@p2, 'c', @p0, 1, 0), (@p3, 'd', @p1, 0, 0)", top, b, c, Uid());
            var tree = JArray.Parse(Get("/HR/DepartListByTree", "id=" + top).Body);
            Assert.Equal(top, (string)tree[0]["id"]);
            Assert.Equal(new[] { "c", "b" }, tree[0]["children"].Select(d => (string)d["text"]).ToArray());
            Assert.Equal("leaf", (string)tree[0]["children"][0]["cls"]);
        }

        // A student's entry in a competition is recorded once for the signed-in staff member
        [Fact]
        public void AStudentsCompetitionEntryIsRecordedOnceForTheStaffMember()
        {
            var tag = Uid().Substring(0, 12);
            string dept = Uid(), staff = Uid(), game = Uid(), s1 = Uid(), s2 = Uid();
            Sql("INSERT INTO SectDepartment (Id, Name, Sect, OrderIndex, InRecycleBin) VALUES (@p0, @p1, @p1, 0, 0)", dept, tag);
            Sql("INSERT INTO Staff (Id, Name, State, Department, InRecycleBin) VALUES (@p0, @p1, 1, @p2, 0)", staff, tag, dept);
            Sql("INSERT INTO GameType (Id, Name, OrderIndex, InRecycleBin) VALUES (@p0, @p1, 0, 0)", game, tag);
            Sql("INSERT INTO Student (Id, Code, Name, Sex, InRecycleBin) VALUES (@p0, '21001', 'x', 1, 0), (@p1, '20002', 'y', 0, 0)", s1, s2);
            var session = SignInStaff(staff, tag);
            Func<string, string, Answer> enter = (student, num) => PostAs(session, "/HR/UpdateEventInfo", "args=" + Enc("{\"Student\":{\"Id\":\"" + student + "\"},\"GameType\":{\"Id\":\"" + game + "\"},\"RegistNum\":\"" + num + "\",\"Prize\":\"P\"}"));

            Assert.Equal("新增成功!", (string)enter(s1, "R1").Json("message"));
            Assert.Equal("新增成功!", (string)enter(s2, "R2").Json("message"));
            Assert.Equal("重复录入!", (string)enter(s1, "R3").Json("message"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Event WHERE GameType = @p0 AND Staff = @p1 AND CreateBy = @p2", game, staff, tag)));
            Assert.Equal("OKR1P", (string)Sql("SELECT Remark FROM Event WHERE Student = @p0", s1));
        }

        // The students chosen are declared for the year's innovator selection once, in the staff member's department
        [Fact]
        public void ChosenStudentsAreDeclaredOnceInTheStaffMembersDepartment()
        {
            var tag = Uid().Substring(0, 12);
            string dept = Uid(), staff = Uid(), s1 = Uid(), s2 = Uid();
            Sql("INSERT INTO SectDepartment (Id, Name, Sect, OrderIndex, InRecycleBin) VALUES (@p0, @p1, @p1, 0, 0)", dept, tag);
            Sql("INSERT INTO Staff (Id, Name, State, Department, InRecycleBin) VALUES (@p0, @p1, 1, @p2, 0)", staff, tag, dept);
            Sql("INSERT INTO Student (Id, Code, Name, Idcard, Sex, InRecycleBin) VALUES (@p0, '21001', @p2, '1', 1, 0), (@p1, '19002', @p2, '2', 0, 0)", s1, s2, tag);
            var session = SignInStaff(staff, tag);
            var args = "args=" + Enc("[{\"Student\":{\"Id\":\"" + s1 + "\",\"Code\":\"21001\"}},{\"Student\":{\"Id\":\"" + s2 + "\",\"Code\":\"19002\"}}]") + "&Files=none.jpg";

            Assert.Equal("1", PostAs(session, "/HR/Declare", args).Body);
            Assert.Equal("1", PostAs(session, "/HR/Declare", args).Body);
            Assert.Equal("2019 2021", Sql("SELECT GROUP_CONCAT(StartYear ORDER BY StartYear SEPARATOR ' ') FROM AnnualPerson WHERE Department = @p0 AND Sect = @p1 AND Name = @p1", dept, tag));
        }

        // Posts' staff entries are deleted by the grid's rows; an unknown one is reported
        [Fact]
        public void PostStaffEntriesAreDeletedAndAnUnknownOneIsReported()
        {
            string a = Uid(), b = Uid();
            Sql("INSERT INTO PostStaff (Id, InRecycleBin) VALUES (@p0, 0), (@p1, 0)", a, b);
            var deleted = Post("/HR/DeletePostStaff", "args=" + Enc("[{\"Id\":\"" + a + "\"},{\"Id\":\"" + b + "\"}]"));
            Assert.True((bool)deleted.Json("Success"));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM PostStaff WHERE Id IN (@p0, @p1)", a, b)));
            Assert.Equal("删除失败！", (string)Post("/HR/DeletePostStaff", "args=" + Enc("[{\"Id\":\"" + a + "\"}]")).Json("Message"));
        }

        // The award details list the entries of the filter with their student; a student's data is updated, an unknown one refused
        [Fact]
        public void AwardDetailsListTheEntriesWithTheirStudentsAndStudentsAreUpdated()
        {
            var tag = Uid();
            string s1 = Uid(), s2 = Uid();
            Sql("INSERT INTO VStudent (Id, Name, Sect, Department, InRecycleBin) VALUES (@p0, 'x', 'S', 'D1', 0), (@p1, 'y', 'S', 'D2', 0)", s1, s2);
            Sql("INSERT INTO VEvent (Id, Student, Remark, SortNum, InRecycleBin) VALUES (@p0, @p1, @p2, 1, 0), (@p3, @p4, @p2, 2, 0)", Uid(), s1, tag, Uid(), s2);
            var list = Post("/HR/QueryStudentDetailedInfo", "start=0&limit=10&filters=" + Enc("[{\"field\":\"Remark\",\"value\":\"" + tag + "\"}]"));
            Assert.Equal(2, (int)list.Json("total"));
            Assert.Equal(new[] { "x SD1", "y SD2" }, list.Json("data").Select(e => (string)e["stuName"] + " " + (string)e["ssdept"]).OrderBy(t => t).ToArray());

            Assert.Equal("操作成功!", (string)Post("/HR/UpdateStudentInfo", "args=" + Enc("{\"Id\":\"" + s1 + "\",\"Name\":\"z\",\"Sect\":\"S\",\"Department\":\"D3\"}")).Json("message"));
            Assert.Equal("z D3", Sql("SELECT CONCAT(Name, ' ', Department) FROM VStudent WHERE Id = @p0", s1));
            Assert.Equal("操作失败!", (string)Post("/HR/UpdateStudentInfo", "args=" + Enc("{\"Id\":\"" + Uid() + "\",\"Name\":\"z\"}")).Json("message"));
        }

        // The student lists run stored procedures no script holds: the database's error is the answer
        [Fact]
        public void TheStudentListsAnswerTheDatabasesErrorForTheirProcedures()
        {
            var answer = Get("/HR/Student_Data_Select", "start=0&limit=10");
            Assert.Contains("SP_GETSTUDENT", answer.Body);
        }

        private static long NewResume(string name, long process)
        {
            return Convert.ToInt64(Sql("INSERT INTO Resume (Name, ParseProcess, IsArchived, IsEmployee, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0); SELECT LAST_INSERT_ID()", name, process));
        }

        // A résumé's merge records are listed
        [Fact]
        public void AResumesMergeRecordsAreListed()
        {
            var resume = NewResume(Uid(), 1);
            Sql("INSERT INTO MergeRecord (ResumeId, InRecycleBin) VALUES (@p0, 0), (@p0, 0), (@p1, 0)", resume, resume + 1000000);
            var merged = Get("/HR/FindMergeRecords", "resumeId=" + resume);
            Assert.True((bool)merged.Json("success"));
            Assert.Equal(new[] { resume, resume }, merged.Json("data").Select(m => (long)m["ResumeId"]).ToArray());
        }

        // The résumé list page offers the entries of its dictionaries and the sources of the résumé source dictionary
        [Fact]
        public void TheResumeListPageOffersItsDictionaryEntries()
        {
            var tag = Uid();
            Sql("INSERT INTO Dictionaries (Vcode, Number, Data, InRecycleBin) VALUES ('applySex', 1, @p0, 0), ('applySex', 2, @p1, 0)", tag + "m", tag + "f");
            var source = Convert.ToInt64(Sql("INSERT INTO Dictionaries (Vcode, Number, Data, InRecycleBin) VALUES ('ResumeSource', 0, '', 0); SELECT LAST_INSERT_ID()"));
            Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (@p1, @p0, 1, 1, 0, 0)", tag + "web", source);
            var page = Get("/HR/HRResumeList").Body;
            Assert.Contains(tag + "m", page);
            Assert.Contains(tag + "f", page);
            Assert.Contains(tag + "web", page);
        }

        // A résumé's tracking page lists its tracking steps
        [Fact]
        public void AResumesTrackingPageListsItsSteps()
        {
            var tag = Uid();
            var resume = NewResume(tag, 2);
            Sql("INSERT INTO Tracker (ResumeId, Number, IsRead, ParseProcess, InRecycleBin) VALUES (@p0, 1, @p1, 1, 0), (@p0, 2, @p2, 2, 0)", resume, tag + "x", tag + "y");
            var page = Get("/HR/TrackerRecord", "resumeId=" + resume + "&resumePath=p").Body;
            Assert.Contains(tag + "x", page);
            Assert.Contains(tag + "y", page);
        }

        // Assigning résumés stores the assignee, then answers the failure of the missing login of the other program's session
        [Fact]
        public void AssigningResumesStoresTheAssigneeAndReportsTheMissingSessionLogin()
        {
            var tag = Uid();
            long a = NewResume(tag, 1), b = NewResume(tag, 1);
            var importance = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 1, 1, 0, 0); SELECT LAST_INSERT_ID()", tag));
            SignInPlainUser();
            var answer = Post("/HR/AssignUser", "ids=" + a + "&ids=" + b + "&u=" + PlainUserId + "&at=" + importance + "&r=isresumepage");
            Assert.False((bool)answer.Json("success"));
            Assert.False(string.IsNullOrEmpty((string)answer.Json("msg")));
            Assert.Equal(PlainUserId + " " + importance, Sql("SELECT CONCAT(`User`, ' ', IMPortant) FROM Resume WHERE Id = @p0", a));
            Assert.Equal(DBNull.Value, Sql("SELECT `User` FROM Resume WHERE Id = @p0", b));
        }

        // A schedule change that fails part-way (no session login here) leaves the résumé as it was
        [Fact]
        public void AScheduleChangeThatFailsLeavesTheResumeAsItWas()
        {
            var tag = Uid();
            var resume = NewResume(tag, 1);
            var step = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 1, 1, 0, 0); SELECT LAST_INSERT_ID()", tag));
            var choice = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, @p1, 1, 0, 0); SELECT LAST_INSERT_ID()", tag, step));
            Assert.False((bool)Post("/HR/UpdateResumeSchedule", "ids=" + resume + "&ri.Id=" + choice + "&parseProcess=0").Json("success"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT ParseProcess FROM Resume WHERE Id = @p0", resume)));
        }

        // The résumé list's query is HQL held by name in no file: the list's own catch answers an empty answer
        [Fact]
        public void TheResumeListWhoseQueryIsInNoFileAnswersEmpty()
        {
            var list = Post("/HR/GetResumeList", "PageSize=10&CurrentPage=1&FilterEntity.filterise=1&FilterEntity.keyword=x");
            Assert.False((bool)list.Json("Result"));
            Assert.Equal("", (string)list.Json("Message"));
            Assert.Null((string)list.Json("Data"));
        }

        // A staff member of state 0 is added, a stored one updated; updating an unknown one is refused
        [Fact]
        public void StaffMembersAreAddedAndUpdated()
        {
            var tag = Uid();
            Assert.Equal("true", Post("/HR/AddStaff", "args=" + Enc("{\"Name\":\"" + tag + "a\",\"State\":0}")).Body);
            Assert.Equal("true", Post("/HR/AddStaff", "args=" + Enc("{\"Name\":\"" + tag + "b\",\"State\":0}")).Body);
            var id = (string)Sql("SELECT Id FROM Staff WHERE Name = @p0", tag + "a");
            Assert.Equal(32, id.Length);
            Assert.Equal("true", Post("/HR/AddStaff", "args=" + Enc("{\"Id\":\"" + id + "\",\"Name\":\"" + tag + "c\",\"State\":1}")).Body);
            Assert.Equal(tag + "b " + tag + "c", Sql("SELECT GROUP_CONCAT(Name ORDER BY Name SEPARATOR ' ') FROM Staff WHERE Name LIKE CONCAT(@p0, '%')", tag));
            Assert.Equal("操作失败!", (string)Post("/HR/UpdateStaffInfo", "args=" + Enc("{\"Id\":\"" + Uid() + "\",\"State\":1}")).Json("message"));
        }

        // The award summary export gives each filtered entry with its student, item, item group, year, rank and prize
        [Fact]
        public void TheAwardSummaryExportGivesEachEntryWithItsNames()
        {
            var tag = Uid();
            string group = Uid(), item = Uid(), year = Uid(), comment = Uid(), level = Uid(), s1 = Uid(), s2 = Uid();
            Sql("INSERT INTO GameType (Id, Name, OrderIndex, InRecycleBin) VALUES (@p0, 'group', 0, 0)", group);
            Sql("INSERT INTO GameType (Id, Name, OrderIndex, ParentId, InRecycleBin) VALUES (@p0, 'item', 0, @p1, 0)", item, group);
            Sql("INSERT INTO StudyYear (Id, Name, InRecycleBin) VALUES (@p0, '2026', 0)", year);
            Sql("INSERT INTO PrizeComment (Id, Name, InRecycleBin) VALUES (@p0, 'c', 0)", comment);
            Sql("INSERT INTO PrizeLevel (Id, Name, Num, InRecycleBin) VALUES (@p0, 'first', 1, 0)", level);
            var rank = Convert.ToInt64(Sql("INSERT INTO `Rank` (Name, InRecycleBin) VALUES ('gold', 0); SELECT LAST_INSERT_ID()"));
            Sql("INSERT INTO Student (Id, Code, Name, Sex, InRecycleBin) VALUES (@p0, '1', 'x', 1, 0), (@p1, '2', 'y', 0, 0)", s1, s2);
            Sql(@"INSERT INTO Event (Id, Student, GameType, StudyYear, `Rank`, Comment, PrizeLevel, Remark, CtsZnum, Sort, TsSort, InRecycleBin)
                  VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 1, 1, 1, 0), (@p8, @p9, @p2, @p3, @p4, @p5, @p6, @p7, 2, 2, 2, 0)", Uid(), s1, item, year, rank, comment, level, tag, Uid(), s2);
            var export = Post("/HR/QueryStudentSummarizeInfo", "filters=" + Enc("[{\"field\":\"Remark\",\"value\":\"" + tag + "\"}]"));
            var rows = JArray.Parse((string)JToken.Parse(export.Body));
            Assert.Equal(new[] { "x item group 2026 gold first 1", "y item group 2026 gold first 0" },
                rows.Select(r => string.Join(" ", r["StudentName"], r["GameTypeName"], r["GameTypeName_One"], r["StudyYear"], r["RankName"], r["PrizeLevelName"], r["Gender"])).OrderBy(t => t).ToArray());
        }

        // Family and emergency rows posted with a new archive are stored under it, and its detail lists them
        [Fact]
        public void FamilyRowsPostedWithANewArchiveAreStoredUnderItAndListed()
        {
            var number = Guid.NewGuid().ToString("N");
            var add = Post("/HR/ArchiveAdd", "Name=" + number + "&FileNumber=" + number + "&EmployeeFamily[0].InRecycleBin=false&EmployeeKinsfolk[0].InRecycleBin=false");
            Assert.True((bool)add.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM EmployeeArchive WHERE FileNumber = @p0", number));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmployeeFamily WHERE ArchiveId = @p0", id)));
            Assert.Single((JArray)Get("/HR/ArchiveDetail", "id=" + id).Json("Data")["EmployeeFamily"]);
        }

        // A department added under another gets the departments above it and its path, which the HR lists read
        [Fact]
        public void ADepartmentAddedUnderAnotherIsListedUnderItWithItsPath()
        {
            var tag = Guid.NewGuid().ToString("N");
            Post("/Settings/AddGroup", "Name=a" + tag);
            var top = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", "a" + tag));
            Post("/Settings/AddGroup", "Name=b" + tag + "&ParentId=" + top);
            Post("/Settings/AddGroup", "Name=c" + tag + "&ParentId=" + Sql("SELECT Id FROM `Group` WHERE Name = @p0", "b" + tag));
            var depts = JObject.Parse(Post("/HR/GetDepts", "").Body);
            Assert.Equal("a" + tag + " > b" + tag + " > c" + tag, (string)depts.Descendants().OfType<JObject>().Single(d => (string)d["name"] == "c" + tag)["path"]);
            var under = JArray.Parse(Post("/HR/OrgSelect", "groupId=" + top).Body).Select(g => (string)g["text"]).OrderBy(n => n);
            Assert.Equal(new[] { "a" + tag, "b" + tag, "c" + tag }, under);
        }

        // Deleting several recruitment posts moves them to the recycle bin
        [Fact]
        public void DeletingSeveralRecruitmentPostsBinsThem()
        {
            var tag = Guid.NewGuid().ToString("N");
            var a = Convert.ToInt64(Sql("INSERT INTO RecruitPost (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var b = Convert.ToInt64(Sql("INSERT INTO RecruitPost (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("删除成功", (string)Post("/HR/RecruitPostDelAll", "deleteIds[0]=" + a + "&deleteIds[1]=" + b).Json("Message"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT SUM(InRecycleBin) FROM RecruitPost WHERE Name = @p0", tag)));
        }
    }
}
