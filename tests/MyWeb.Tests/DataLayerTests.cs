/*
 * Exercises two data providers against one Notes table: the SimpleSql provider kept in a field,
 * and the MyWeb.DAL provider that individual tests create locally. A static constructor creates
 * the table once. Every test marks the rows it inserts with a per-instance random title prefix and
 * filters on it, so rows from other tests or earlier runs do not change its counts. Both providers
 * turn the properties of the query objects into WHERE, ORDER BY and paging clauses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MyWeb.Tests
{
    [SimpleSql.DBTable("Notes")]
    [MyWeb.Models.DBTable("Notes")]
    public class Note
    {
        public int? Id { get; set; }
        public string Title { get; set; }
        public int? Score { get; set; }
        public bool? IsTop { get; set; }
        public DateTime? CreateTime { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Each property name carries its condition kind: Contains becomes a LIKE match, From and To an
    /// inclusive range, and an array an IN list, as the query test shows.
    /// </summary>
    public class NoteQuery : SimpleSql.Query
    {
        public string TitleContains { get; set; }
        public int? ScoreFrom { get; set; }
        public int? ScoreTo { get; set; }
        public int?[] Scores { get; set; }
        public bool? IsTop { get; set; }
    }

    public class DalNoteQuery : MyWeb.Models.Query
    {
        public string TitleContains { get; set; }
        public int? Score { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// SimpleSql和MyWeb.DAL的数据提供者，经Mono的SqlClient运行在SQL Server替身上（测试库MyWebTests）
    /// </summary>
    public class DataLayerTests
    {
        private readonly SimpleSql.SqlServerDataProvider db = new SimpleSql.SqlServerDataProvider();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own eight-hex-character
        /// prefix and sees only its own rows when it filters by title.
        /// </summary>
        private readonly string prefix = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Runs once per test process before the first test. A SqlException from CREATE TABLE is
        /// taken to mean the table already exists, so reruns against the same database carry on.
        /// </summary>
        static DataLayerTests()
        {
            try
            {
                new SimpleSql.SqlServerDataProvider().Execute("CREATE TABLE Notes (Id int IDENTITY(1,1) PRIMARY KEY, Title nvarchar(100) NULL, Score int NULL, IsTop bit NULL DEFAULT (0), CreateTime datetime NULL DEFAULT (getdate()), Status nvarchar(20) NULL)");
            }
            catch (SqlException)
            {
                // 表已存在
            }
        }

        private Note[] InsertNotes(params int[] scores)
        {
            // Titles are prefix-0, prefix-1 and so on. Rows are inserted one at a time in argument
            // order, so identity Ids rise in the same order as the scores.
            var notes = scores.Select((score, i) => new Note { Title = prefix + "-" + i, Score = score }).ToArray();
            foreach (var note in notes)
            {
                db.Insert(note);
            }
            return notes;
        }

        [Fact]
        public void InsertFillsIdAndColumnDefaults()
        {
            var note = InsertNotes(7)[0];
            Assert.True(note.Id > 0);
            Assert.False(note.IsTop);
            // CreateTime comes from the getdate() column default, so it is only checked to lie
            // within five minutes of the test machine's clock.
            Assert.True(Math.Abs((note.CreateTime.Value - DateTime.Now).TotalMinutes) < 5);
            Assert.Equal(note.Title, db.QueryById<Note>(note.Id).Title);
            Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(1) FROM Notes WHERE Title LIKE @t", new { t = prefix + "%" }));
        }

        [Fact]
        public void QueryTurnsQueryPropertiesIntoConditions()
        {
            var notes = InsertNotes(1, 5, 9, 12);
            Assert.Equal(4, db.Query<Note>(new NoteQuery { TitleContains = prefix }).Count);
            // From and To are inclusive: scores 1, 5, 9, 12 limited to 5..9 yield 5 and 9, in
            // ascending order because of OrderDirection.
            var ranged = db.Query<Note>(new NoteQuery { TitleContains = prefix, ScoreFrom = 5, ScoreTo = 9, OrderDirection = SimpleSql.OrderDirection.Asc });
            Assert.Equal(new int?[] { 5, 9 }, ranged.Select(x => x.Score).ToArray());
            Assert.Equal(new int?[] { 12, 1 }, db.Query<Note>(new NoteQuery { TitleContains = prefix, Scores = new int?[] { 1, 12 } }).Select(x => x.Score).ToArray());
            Assert.Equal(new int?[] { 9 }, db.Query<Note>(new NoteQuery { Ids = new int?[] { notes[2].Id } }).Select(x => x.Score).ToArray());
            Assert.Equal(5, db.Query<Note>(new NoteQuery { Id = notes[1].Id }).Single().Score);
            // An empty array yields no rows rather than dropping the condition, even with no title
            // filter set.
            Assert.Empty(db.Query<Note>(new NoteQuery { Scores = new int?[0] }));
            // The null in the id list is skipped. The scores are sorted here so the check does not
            // depend on the order QueryByIds returns.
            Assert.Equal(new[] { 12, 5 }, db.QueryByIds<Note>(new int?[] { notes[3].Id, null, notes[1].Id }).Select(x => x.Score.Value).OrderByDescending(x => x).ToArray());
        }

        [Fact]
        public void PagedQueryCountsAndTakesOnePage()
        {
            InsertNotes(1, 2, 3, 4, 5);
            var query = new NoteQuery { TitleContains = prefix, Page = 2, PageSize = 2 };
            // With the default descending direction, five scores in pages of two are 5,4 | 3,2 |
            // 1. So page 2 is {3, 2}, and PageCount is ceil(5/2) = 3, written back into the query
            // with Count.
            query.SetOrderBy("Score");
            var page = db.PagedQuery<Note>(query);
            Assert.Equal(5, query.Count);
            Assert.Equal(3, query.PageCount);
            Assert.Equal(new int?[] { 3, 2 }, page.Select(x => x.Score).ToArray());
        }

        [Fact]
        public void UpdateByIdOrFiltersWithOrWithoutNulls()
        {
            var notes = InsertNotes(1, 2);
            // With nulls ignored only Title is written, so Score keeps its inserted value 1.
            Assert.Equal(1, db.Update(new Note { Id = notes[0].Id, Title = prefix + "-new" }, ignoreNullPropertiesstring: true));
            var updated = db.QueryById<Note>(notes[0].Id);
            Assert.Equal(prefix + "-new", updated.Title);
            Assert.Equal(1, updated.Score);

            // The second argument supplies the WHERE condition. Without ignoring nulls the null
            // Score is written too, clearing the column; with no Id and no condition, Update
            // throws.
            db.Update(new Note { Title = prefix + "-plain" }, new { Id = notes[1].Id });
            Assert.Null(db.QueryById<Note>(notes[1].Id).Score);
            var error = Assert.Throws<Exception>(() => db.Update(new Note { Title = "x" }));
            Assert.Contains("更新条件不能为空", error.Message);
        }

        [Fact]
        public void DeleteByQueryAndRefusesNoCondition()
        {
            var notes = InsertNotes(1, 2, 3);
            // ScoreFrom = 2 removes the notes scored 2 and 3, leaving only notes[0] under this
            // prefix; an empty query makes Delete throw instead.
            db.Delete<Note>(new NoteQuery { TitleContains = prefix, ScoreFrom = 2 });
            Assert.Equal(new[] { notes[0].Id }, db.Query<Note>(new NoteQuery { TitleContains = prefix }).Select(x => x.Id).ToArray());
            Assert.Contains("没有删除条件", Assert.Throws<Exception>(() => db.Delete<Note>(new NoteQuery())).Message);
        }

        [Fact]
        public void DapperProviderQueriesPagesInsertsUpdatesAndDeletes()
        {
            var dal = new MyWeb.DAL.SqlServerDataProvider();
            var notes = new[] { 4, 6, 8 }.Select(score => new Note { Title = prefix + "-dal", Score = score }).ToArray();
            foreach (var note in notes)
            {
                dal.Insert(note);
            }
            Assert.True(notes.All(x => x.Id > 0 && x.IsTop == false));

            var query = new DalNoteQuery { TitleContains = prefix, PageSize = 2, OrderBy = "Score", OrderDirection = MyWeb.Models.OrderDirection.Asc };
            // On this provider Query applies PageSize to return the first page and stores the full
            // match count, 3, in query.Count.
            Assert.Equal(new int?[] { 4, 6 }, dal.Query<Note>(query).Select(x => x.Score).ToArray());
            Assert.Equal(3, query.Count);
            // With raw SQL the parameter is bound as given, so the LIKE wildcard is added here.
            // Three rows in descending order are 8,6 | 4, giving {4} on page 2.
            var paged = dal.PagedQuery<Note>("SELECT * FROM Notes WHERE Title LIKE @TitleContains", new DalNoteQuery { TitleContains = prefix + "%", Page = 2, PageSize = 2 });
            Assert.Equal(new int?[] { 4 }, paged.Select(x => x.Score).ToArray());

            Assert.Equal(1, dal.Update(new { Score = 10 }, new { Id = notes[2].Id }, tableName: "Notes"));
            Assert.Equal(10, dal.Query<Note>(new DalNoteQuery { Id = notes[2].Id }).Single().Score);
            dal.Delete<Note>(new DalNoteQuery { Score = 10 });
            // Only the row updated to 10 is deleted, leaving two of the three rows with this
            // prefix.
            Assert.Equal(2, dal.ExecuteScalar<int>("SELECT COUNT(1) FROM Notes WHERE Title LIKE @t", new { t = prefix + "%" }));
        }

        [Fact]
        public void DapperProviderKeepsConditionsEndingInSAndQueriesAllWithoutQuery()
        {
            var dal = new MyWeb.DAL.SqlServerDataProvider();
            foreach (var status in new[] { "a", "b", "c" })
            {
                dal.Insert(new Note { Title = prefix, Status = status });
            }
            // Status ends in "s" but is still compared as a single value, not treated as a list,
            // so only the "b" row matches.
            Assert.Single(dal.Query<Note>(new DalNoteQuery { TitleContains = prefix, Status = "b" }));
            dal.Delete<Note>(new DalNoteQuery { TitleContains = prefix, Status = "a" });
            // A direction written inside OrderBy is kept, so Status desc orders the remaining rows
            // c, b despite OrderDirection Asc. Called with only a table name, Query returns every
            // row of that table.
            var query = new DalNoteQuery { TitleContains = prefix, OrderBy = "Status desc,Id", OrderDirection = MyWeb.Models.OrderDirection.Asc };
            Assert.Equal(new[] { "c", "b" }, dal.Query<Note>(query).Select(x => x.Status));
            Assert.Equal(dal.ExecuteScalar<int>("SELECT COUNT(1) FROM Notes"), dal.Query<Note>(tableName: "Notes").Count());
        }

        [Fact]
        public void OrderByWithDirectionsAndArraysNoRowOrSomeColumnsInRawSql()
        {
            var notes = InsertNotes(1, 2, 2);
            var query = new NoteQuery { TitleContains = prefix, OrderDirection = SimpleSql.OrderDirection.Asc };
            query.SetOrderBy("Score desc, Id");
            // Scores 1, 2, 2 sort by Score descending, then by Id under the query's Asc direction,
            // giving notes[1], notes[2], notes[0].
            Assert.Equal(new[] { notes[1].Id, notes[2].Id, notes[0].Id }, db.Query<Note>(query).Select(x => x.Id));
            query.SetOrderBy("Id desc");
            Assert.Equal(notes[2].Id, db.Query<Note>(query).First().Id);
            var ids = new { ids = new[] { notes[0].Id, notes[1].Id } };
            // The array parameter is expanded into an IN list. The same object is reused for the
            // count.
            Assert.Equal(2, db.Execute("UPDATE Notes SET Score=5 WHERE Id IN @ids", ids));
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(1) FROM Notes WHERE Score=5 AND Id IN @ids", ids));
            // A query that returns no row gives the default int, 0. Columns left out of a raw
            // SELECT stay null on the mapped entity.
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT Score FROM Notes WHERE Id=0"));
            Assert.Null(db.Query<Note>("SELECT Id, Title FROM Notes WHERE Id=@Id", new { notes[0].Id }).Single().Score);
        }

        [Fact]
        public void TransactionsRunOnTheirConnectionAndCloseIt()
        {
            IDbConnection connection;
            // Disposing the transaction without Commit closes its connection and discards the
            // insert, which was visible only inside the transaction.
            using (var tran = db.BeginTransaction())
            {
                connection = tran.Connection;
                db.Insert(new Note { Title = prefix }, tran);
                Assert.Single(db.Query<Note>(new NoteQuery { TitleContains = prefix }, tran));
            }
            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Empty(db.Query<Note>(new NoteQuery { TitleContains = prefix }));

            var dal = new MyWeb.DAL.SqlServerDataProvider();
            using (var tran = dal.BeginTransaction())
            {
                connection = tran.Connection;
                dal.Insert(new Note { Title = prefix }, transaction: tran);
                // On the DAL provider, Commit itself closes the connection, and the committed row
                // is then visible to the other provider.
                tran.Commit();
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
            Assert.Single(db.Query<Note>(new NoteQuery { TitleContains = prefix }));
        }
    }
}
