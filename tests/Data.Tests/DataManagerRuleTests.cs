using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;
using ZalriRex.Data;

namespace Data.Tests
{
    [DBSerializable(TableName = "Samples", Description = "Rows of the rule tests")]
    public class Sample
    {
        [DBPrimaryKeyField]
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN")]
        public string Id { get; set; }

        [DBSerializableField(Nullable = false), DBIdentityField]
        public int Number { get; set; }

        [DBSerializableField(Length = 50, Description = "A name")]
        public string Name { get; set; }

        [DBSerializableField(Default = "10"), DBIndexField(IndexName = "IX_SAMPLES_STATE")]
        public int State { get; set; }

        [DBSerializableField]
        public bool Active { get; set; }

        [DBSerializableField]
        public bool? Checked { get; set; }

        [DBSerializableField]
        public float Ratio { get; set; }

        [DBSerializableField(Default = "getdate()")]
        public DateTime Created { get; set; }

        [DBSerializableField]
        public XmlDocument Settings { get; set; }

        [DBSerializableField(-1)]
        public string Notes { get; set; }

        [DBSerializableField(FieldType = SqlDbType.Timestamp)]
        public byte[] TimeStamp { get; set; }
    }

    [DBSerializable(TableName = "Evolving")]
    public class EvolvingV1
    {
        [DBPrimaryKeyField, DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false)]
        public string Id { get; set; }

        [DBSerializableField(Length = 20)]
        public string Name { get; set; }
    }

    [DBSerializable(TableName = "Evolving", Version = "2")]
    public class EvolvingV2
    {
        [DBPrimaryKeyField, DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false)]
        public string Id { get; set; }

        [DBSerializableField(Length = 40)]
        public string Name { get; set; }

        [DBSerializableField(Default = "5")]
        public int Level { get; set; }
    }

    [DBSerializable(TableName = "Numbered")]
    public class Numbered
    {
        [DBPrimaryKeyField, DBSerializableField(Nullable = false), DBIdentityField]
        public int Number { get; set; }

        [DBSerializableField(Length = 20)]
        public string Name { get; set; }
    }

    public class DataManagerRuleTests
    {
        static string Id(int n)
        {
            return n.ToString("D32");
        }

        /// <summary>
        /// Columns follow the property types (or FieldType), with lengths, nullability, defaults,
        /// identity and timestamp; values come back as the property types, null ones included.
        /// </summary>
        [Fact]
        public void ColumnsAndValuesFollowThePropertyTypes()
        {
            var db = TestDatabase.Create("Types");
            var manager = new DataManager(DatabasePurpose.Configuration, null, db, typeof(Sample));
            Assert.True(manager.VerifyAndUpdateStructure());
            var columns = TestDatabase.Columns(db, "Samples");
            Assert.Equal("char 32 NO", columns["Id"]);
            Assert.Equal("int  NO", columns["Number"]);
            Assert.Equal("nvarchar 50 YES", columns["Name"]);
            Assert.Equal("int  YES ((10))", columns["State"]);
            Assert.Equal("bit  YES", columns["Active"]);
            Assert.Equal("bit  YES", columns["Checked"]);
            Assert.Equal("real  YES", columns["Ratio"]);
            Assert.Equal("datetime  YES (getdate())", columns["Created"]);
            Assert.Equal("xml -1 YES", columns["Settings"]);
            Assert.Equal("nvarchar -1 YES", columns["Notes"]);
            Assert.Equal("timestamp  YES", columns["TimeStamp"]);

            // Only the id given: defaults, identity and timestamp fill the rest.
            var add = manager.CreateAddManager();
            add.AddField("Id", Id(1));
            Assert.Equal(1, add.Execute());
            var full = new Sample { Id = Id(2), Name = "Zoë", State = 3, Active = true, Checked = true, Ratio = 0.5f, Created = new DateTime(2024, 2, 29, 13, 14, 15), Settings = new XmlDocument(), Notes = new string('n', 5000) };
            full.Settings.LoadXml("<settings a=\"1\"/>");
            add = manager.CreateAddManager();
            add.AddAllFields();
            add.SetObject(full);
            Assert.Equal(1, add.Execute());

            var retrieve = manager.CreateRetrieveManager();
            retrieve.AddSort("Number", true);
            var rows = retrieve.Execute().Cast<Sample>().ToArray();
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.Number));
            Assert.Equal(10, rows[0].State);
            Assert.Null(rows[0].Name);
            Assert.Null(rows[0].Checked);
            Assert.Null(rows[0].Settings);
            Assert.True(Math.Abs((DateTime.Now - rows[0].Created).TotalHours) < 24);
            Assert.Equal(8, rows[0].TimeStamp.Length);
            Assert.Equal(new object[] { "Zoë", 3, true, true, 0.5f, full.Created, "<settings a=\"1\" />", 5000 },
                new object[] { rows[1].Name, rows[1].State, rows[1].Active, rows[1].Checked, rows[1].Ratio, rows[1].Created, rows[1].Settings.OuterXml, rows[1].Notes.Length });
        }

        /// <summary>
        /// Filters join in call order: groups, OR, AND, null tests, and a filter whose value is set
        /// afterwards and changed between executions of the same prepared command.
        /// </summary>
        [Fact]
        public void FiltersCombineInCallOrder()
        {
            var db = TestDatabase.Create("Filters");
            var manager = new DataManager(DatabasePurpose.Configuration, null, db, typeof(Sample));
            Assert.True(manager.VerifyAndUpdateStructure());
            var add = manager.CreateAddManager();
            add.AddAllFields();
            for (int i = 1; i <= 4; i++)
            {
                add.SetObject(new Sample { Id = Id(i), Name = i == 4 ? null : "n" + i, State = i % 2, Created = DateTime.Today });
                Assert.Equal(1, add.Execute());
            }

            var retrieve = manager.CreateRetrieveManager();
            retrieve.AddSort("Id", true);
            retrieve.BeginGroup();
            retrieve.AddFilter("Name", "n1", SelectionOperation.Equal);
            retrieve.AddBoolOperation(BoolOperation.OR);
            retrieve.AddNullFilter("Name");
            retrieve.EndGroup();
            retrieve.AddBoolOperation(BoolOperation.AND);
            int state = retrieve.AddFilter("State", SelectionOperation.GreaterOrEqual);
            retrieve.SetFilterValue(state, 1);
            Assert.Equal(new[] { Id(1) }, retrieve.Execute().Cast<Sample>().Select(s => s.Id));
            retrieve.SetFilterValue(state, 0);
            Assert.Equal(new[] { Id(1), Id(4) }, retrieve.Execute().Cast<Sample>().Select(s => s.Id));

            retrieve.ResetFilters();
            retrieve.AddNotNullFilter("Name");
            retrieve.AddBoolOperation(BoolOperation.AND);
            retrieve.AddFilter("Id", Id(2), SelectionOperation.Greater);
            Assert.Equal(new[] { Id(3) }, retrieve.Execute().Cast<Sample>().Select(s => s.Id));
        }

        /// <summary>
        /// A changed definition alters the live table (wider column, new column with its default,
        /// new version) and keeps the rows; the table is then up to date and left alone.
        /// </summary>
        [Fact]
        public void ChangedDefinitionAltersTheTableOnce()
        {
            var db = TestDatabase.Create("Structure");
            var v1 = new DataManager(DatabasePurpose.Configuration, null, db, typeof(EvolvingV1));
            Assert.True(v1.VerifyAndUpdateStructure());
            var add = v1.CreateAddManager();
            add.AddField("Id", Id(1));
            add.AddField("Name", "before");
            Assert.Equal(1, add.Execute());

            using (var log = new DataManagerLog())
            {
                Assert.True(new DataManager(DatabasePurpose.Configuration, null, db, typeof(EvolvingV2)).VerifyAndUpdateStructure());
                Assert.Single(log.Lines);
                Assert.Contains("Field Name is invalid", log.Lines[0]);
                Assert.Contains("Field Level does not exist", log.Lines[0]);
            }
            var columns = TestDatabase.Columns(db, "Evolving");
            Assert.Equal("nvarchar 40 YES", columns["Name"]);
            Assert.Equal("int  YES ((5))", columns["Level"]);

            var v2 = new DataManager(DatabasePurpose.Configuration, null, db, typeof(EvolvingV2));
            using (var log = new DataManagerLog())
            {
                Assert.True(v2.VerifyAndUpdateStructure());
                Assert.Empty(log.Lines);
            }
            var row = (EvolvingV2)v2.CreateRetrieveManager().Execute().Single();
            Assert.Equal("before", row.Name);
            Assert.Equal(0, row.Level);

            // The key survived the rebuild: a second row with the same id is refused.
            add = v2.CreateAddManager();
            add.AddField("Id", Id(1));
            Assert.Equal(-1, add.Execute());
            Assert.True(v2.ErrorHasOccured);
        }

        /// <summary>
        /// A delete command made for one object and reused for another whose field is null then
        /// matches the rows where that field is null, not the first object's value.
        /// </summary>
        [Fact]
        public void ReusedDeleteCommandMatchesANowNullField()
        {
            var db = TestDatabase.Create("Delete");
            var manager = new DataManager(DatabasePurpose.Configuration, null, db, typeof(EvolvingV1));
            Assert.True(manager.VerifyAndUpdateStructure());
            var add = manager.CreateAddManager();
            add.AddAllFields();
            foreach (var row in new[] { new EvolvingV1 { Id = Id(1), Name = "kept" }, new EvolvingV1 { Id = Id(2) } })
            {
                add.SetObject(row);
                Assert.Equal(1, add.Execute());
            }

            var table = typeof(DataManager).GetField("m_Table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            var prepare = table.GetType().GetMethod("PrepareDeleteCommand", BindingFlags.NonPublic | BindingFlags.Instance);
            var ignore = new[] { "Id" };
            using (var connection = TestDatabase.Open(db))
            using (var command = connection.CreateCommand())
            {
                prepare.Invoke(table, new object[] { command, new EvolvingV1 { Name = "kept" }, ignore, true });
                prepare.Invoke(table, new object[] { command, new EvolvingV1(), ignore, false });
                Assert.Equal(1, command.ExecuteNonQuery());
            }
            Assert.Equal(new[] { Id(1) }, manager.CreateRetrieveManager().Execute().Cast<EvolvingV1>().Select(r => r.Id));
        }

        /// <summary>
        /// A failed commit of the shared design transaction (here its connection was lost) throws,
        /// and the rollback then ends the transaction.
        /// </summary>
        [Fact]
        public void FailedDesignCommitThrows()
        {
            var db = TestDatabase.Create("Commit");
            db.GetTransactedOpenedDesignConnectionNoInitialCatalog().Connection.Close();
            Assert.ThrowsAny<InvalidOperationException>(() => db.CommitTransactedOpenedDesignConnection());
            Assert.NotEqual(0, db.RollbackTransactedOpenedDesignConnection());
        }

        /// <summary>
        /// With CheckPKBeforeInsert on a table whose key is an identity, AddAllFields leaves the key
        /// out and the row is inserted with the key the table gives it.
        /// </summary>
        [Fact]
        public void KeyCheckedInsertOfAnIdentityKey()
        {
            var db = TestDatabase.Create("IdentityKey");
            var manager = new DataManager(DatabasePurpose.Configuration, null, db, typeof(Numbered));
            Assert.True(manager.VerifyAndUpdateStructure());
            var add = manager.CreateAddManager();
            add.CheckPKBeforeInsert = true;
            add.AddAllFields();
            add.SetObject(new Numbered { Name = "first" });
            Assert.Equal(1, add.Execute());
            Assert.Equal(new[] { "first" }, manager.CreateRetrieveManager().Execute().Cast<Numbered>().Select(r => r.Name));
        }
    }
}
