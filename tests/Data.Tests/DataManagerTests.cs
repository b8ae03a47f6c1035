using System;
using System.Data;
using System.Linq;
using Xunit;
using ZalriRex.Data;

namespace Data.Tests
{
    public class DataManagerTests
    {
        // Ids are char(32) like the project's; the first character orders them.
        static readonly string U1 = "1" + Guid.NewGuid().ToString("N").Substring(1);
        static readonly string U2 = "2" + Guid.NewGuid().ToString("N").Substring(1);
        static readonly string O1 = "1" + Guid.NewGuid().ToString("N").Substring(1);
        static readonly string O2 = "2" + Guid.NewGuid().ToString("N").Substring(1);

        static string[] Keys(object[] filters)
        {
            return filters.Cast<RecordingFilter>().Select(f => f.UserId.Trim() + "/" + f.ObjectId.Trim()).ToArray();
        }

        static object[] All(DataManager manager)
        {
            var retrieve = manager.CreateRetrieveManager();
            retrieve.AddSort("UserId", true);
            retrieve.AddSort("ObjectId", true);
            return retrieve.Execute();
        }

        /// <summary>
        /// E1: the RecordingFilters table of 026 is created from its attributes and verified again
        /// without change; records are added, retrieved with filters, updated, locked and deleted
        /// through the managers; a procedure made by CreateOrAlter answers through an output
        /// parameter; roles and grants run; a failed statement shows in ErrorHasOccured.
        /// </summary>
        [Fact]
        public void RecordingFiltersGoThroughTheDataManager()
        {
            var db = TestDatabase.Create("E1");
            var manager = new DataManager(DatabasePurpose.Configuration, null, db, typeof(RecordingFilter), 600);
            Assert.True(manager.VerifyAndUpdateStructure());
            using (var log = new DataManagerLog())
            {
                Assert.True(new DataManager(DatabasePurpose.Configuration, null, db, typeof(RecordingFilter), 600).VerifyAndUpdateStructure());
                Assert.Empty(log.Lines);
            }

            var add = manager.CreateAddManager();
            add.AddAllFields();
            foreach (var pair in new[] { new[] { U1, O1 }, new[] { U1, O2 }, new[] { U2, O1 } })
            {
                add.SetObject(new RecordingFilter { UserId = pair[0], ObjectId = pair[1], IsWritable = true });
                Assert.Equal(1, add.Execute());
            }

            var retrieve = manager.CreateRetrieveManager();
            retrieve.AddFilter("UserId", U1, SelectionOperation.Equal);
            retrieve.AddBoolOperation(BoolOperation.AND);
            retrieve.AddFilter("ObjectId", O1, SelectionOperation.NotEqual);
            Assert.Equal(new[] { U1 + "/" + O2 }, Keys(retrieve.Execute()));
            retrieve.ResetFilters();
            // A pattern as long as the char(32) column, so that padding takes no part.
            retrieve.AddFilter("UserId", "2" + new string('_', 31), SelectionOperation.Like);
            Assert.Equal(new[] { U2 + "/" + O1 }, Keys(retrieve.Execute()));
            retrieve.ResetFilters();
            retrieve.AddSort("ObjectId", false);
            retrieve.AddSort("UserId", true);
            retrieve.MaxRecords = 2;
            Assert.Equal(new[] { U1 + "/" + O2, U1 + "/" + O1 }, Keys(retrieve.Execute()));

            var update = manager.CreateUpdateManager();
            update.AddUpdateField("IsPower", true);
            update.AddFilter("ObjectId", O1, SelectionOperation.Equal);
            Assert.Equal(2, update.Execute());

            // The lock updates the one row it retrieved, by its whole key.
            var locker = manager.CreateRetrieveAndLockManager();
            locker.AddFilter("UserId", U1, SelectionOperation.Equal);
            locker.AddSort("ObjectId", true);
            locker.MaxRecords = 1;
            locker.AddUpdateField("IsFull", true);
            Assert.Equal(new[] { U1 + "/" + O1 }, Keys(locker.Execute()));
            var rows = All(manager).Cast<RecordingFilter>().ToArray();
            Assert.Equal(new[] { true, false, false }, rows.Select(f => f.IsFull));
            Assert.Equal(new[] { true, false, true }, rows.Select(f => f.IsPower));

            var remover = manager.CreateRetrieveAndDeleteManager();
            remover.AddFilter("UserId", U1, SelectionOperation.Equal);
            remover.AddBoolOperation(BoolOperation.AND);
            remover.AddFilter("ObjectId", O2, SelectionOperation.Equal);
            Assert.Single(remover.Execute());
            var delete = manager.CreateDeleteManager();
            delete.AddFilter("UserId", U2, SelectionOperation.Equal);
            Assert.Equal(1, delete.Execute());
            Assert.Equal(new[] { U1 + "/" + O1 }, Keys(All(manager)));

            using (var connection = TestDatabase.Open(db))
            {
                Assert.True(DataManager.CreateDefaultRoles(connection));
                DataManager.CreateOrAlter(connection, SqlObjectType.SqlStoredProcedure, "CountRecordingFilters",
                    "@userId char(32), @count int OUTPUT AS BEGIN SELECT @count = COUNT(*) FROM RecordingFilters WHERE UserId = @userId END",
                    DbRole.DataReader, DbPermission.Execute);
                // The second call finds the procedure and alters it.
                DataManager.CreateOrAlter(connection, SqlObjectType.SqlStoredProcedure, "CountRecordingFilters",
                    "@userId char(32), @count int OUTPUT AS BEGIN SELECT @count = COUNT(*) + 100 FROM RecordingFilters WHERE UserId = @userId END",
                    DbRole.DataReader, DbPermission.Execute);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CountRecordingFilters";
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@userId", U1);
                    var count = command.Parameters.Add("@count", SqlDbType.Int);
                    count.Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    Assert.Equal(101, count.Value);
                }
                Assert.True(DataManager.GrantPermissions(connection, "RecordingFilters", DbRole.DataWriter, DbPermission.SelectInsertUpdateDelete));
            }

            // ReportsFilters was never created: the retrieve fails and says so; the next one clears it.
            var missing = new DataManager(DatabasePurpose.Configuration, null, db, typeof(ReportFilter)).CreateRetrieveManager();
            Assert.Null(missing.Execute());
            Assert.True(missing.ErrorHasOccured);
            Assert.NotEmpty(retrieve.Execute());
            Assert.False(retrieve.ErrorHasOccured);
        }
    }
}
