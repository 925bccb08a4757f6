/*
 * Each test opens a downloader connection on its own copy of the CleanStats.mdb template, then
 * drives DatabaseHelper and the look-up classes through it. Results are read back through the
 * Query and Scalar helpers. xUnit builds a new instance of the class for every test, so each test
 * gets a fresh file, and Dispose closes it afterwards.
 */
extern alias downloader;
using System;
using System.IO;
using System.Linq;
using Halo3StastisticsDownloader;
using Xunit;
using static Halo3Statistics.Tests.Helpers;
using OleDbConnection = downloader::System.Data.OleDb.OleDbConnection;

namespace Halo3Statistics.Tests
{
    /// <summary>DatabaseHelper and the look-ups on a fresh copy of the CleanStats.mdb template.</summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// NewFolder is evaluated once per instance, so two tests never share a database file.
        /// </summary>
        readonly string database = Path.Combine(NewFolder(), "Stats.mdb");
        readonly OleDbConnection connection;

        public DatabaseTests()
        {
            // The copy has to come before Open: the connection is opened with FailIfMissing, so a
            // missing file throws instead of being created.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CleanStats.mdb"), database);
            connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database + ";");
            // Open also reads the column names of every table in the copied template; those names
            // decide which bracketed names in later SQL are kept and which are bound as
            // parameters.
            connection.Open();
        }

        public void Dispose()
        {
            connection.Close();
        }

        [Fact]
        public void GameRowsGoFromPlaceholderToFinished()
        {
            DatabaseHelper helper = new DatabaseHelper(connection);
            int errorCount;
            // Before GameAdd there is no row, even when the second argument is true.
            Assert.False(helper.GameExists(7, true, out errorCount));

            helper.GameAdd(7);
            Assert.True(helper.GameExists(7, true, out errorCount));
            // The test expects a row made by GameAdd to count only when true is passed, to report
            // an error count of 1, and to be listed by GameErrors.
            Assert.Equal(1, errorCount);
            Assert.False(helper.GameExists(7, false, out errorCount));
            Assert.Equal(new[] { 7 }, helper.GameErrors());

            helper.GameUpdate(7, new DateTime(2008, 12, 4, 20, 0, 0), 1, 2, 3, 600, true, 1);
            Assert.True(helper.GameExists(7, false, out errorCount));
            // After GameUpdate the row counts with false as well, and its error count reads 2.
            Assert.Equal(2, errorCount);
            Assert.Equal(new object[] { new DateTime(2008, 12, 4, 20, 0, 0), 1, 2, 3, 600 }, Query(database, "select Date, GameTypeID, MapID, PlaylistID, Duration from Games")[0]);

            helper.GameFinish(7);
            Assert.Empty(helper.GameErrors());
        }

        [Fact]
        public void LookupInsertsUnknownNamesAndReadsKnownOnes()
        {
            MapLookup maps = new MapLookup(connection);
            // The copied template holds no maps yet: the first two new names get IDs 1 and 2 in
            // the order they are asked for.
            Assert.Equal(1, maps.GetID("Guardian"));
            Assert.Equal(2, maps.GetID("Foundry"));
            // A new look-up has an empty cache, so it reads the row.
            Assert.Equal(1, new MapLookup(connection).GetID("Guardian"));
            // A count of 2 after three calls shows that asking again for "Guardian" added no row.
            Assert.Equal(2L, Scalar(database, "select count(*) from Maps"));
        }

        [Fact]
        public void MedalImagesOfBothSizesShareOneRow()
        {
            MedalLookup medals = new MedalLookup(connection);
            int spree = medals.GetID("killing_spree40", "Killing Spree", "Five kills in a row");
            // The 25-pixel image name, given with no title or description, finds the row made from
            // the 40-pixel one.
            Assert.Equal(spree, medals.GetID("killing_spree25"));
            // Only the size at the end of the name is changed.
            int kills = medals.GetID("kills_40_in_a_row25", "Forty Kills", "Forty kills in a row");
            Assert.Equal(kills, medals.GetID("kills_40_in_a_row40"));
        }

        [Fact]
        public void DuplicatePvPRowIsReportedAndSkipped()
        {
            DatabaseHelper helper = new DatabaseHelper(connection);
            helper.PlayervsPlayerAddOrUpdate(7, 1, 2, 5, false);
            // The same game and player pair again with 9 kills must not throw out of the method.
            // The table then keeps one row with the first call's 5 kills.
            helper.PlayervsPlayerAddOrUpdate(7, 1, 2, 9, false);

            Assert.Equal(new object[] { 7, 1, 2, 5 }, Query(database, "select * from GamePvP").Single());
        }
    }
}
