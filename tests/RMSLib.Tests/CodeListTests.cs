/*
 * Loads code tables from XML fixtures in the test output's Data folder into the static
 * dStaticList. It then checks the merged result after a save and reload, the bulk item flags, and
 * the run and job checklists built from those tables. LoadCodes resets the static DataSet first,
 * so each test starts from codes.xml alone. Parallel runs are turned off for the whole assembly,
 * because its tests share static terminal and code-list state.
 */
using System.Data;
using System.IO;
using System.Xml;
using RMSLib.AppData;
using RMSLib.AppData.Checklist;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RMSLib.Tests
{
    /// <summary>
    /// The code tables of a "codes" reply go through dStaticList as rsCodes hands them on: merged,
    /// saved, loaded again after a restart, and turned into the run check lists.
    /// </summary>
    public class CodeListTests
    {
        internal static XmlDocument Fixture(string name)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", name));
            return doc;
        }

        internal static void LoadCodes()
        {
            dStaticList.DataSet = new DataSet("codelists");
            var codes = Fixture("codes.xml");
            // The fixture's NewCRC attribute is stored as the set's CRC.
            dStaticList.Set(codes, codes.DocumentElement.GetAttribute("NewCRC"));
        }

        [Fact]
        public void CodeListsAreMergedSavedAndLoadedAgain()
        {
            LoadCodes();
            var more = Fixture("codes2.xml");
            // A second reply is merged on top of the first, with its own CRC.
            dStaticList.Set(more, "4712");
            dStaticList.Save();

            // A restart: an empty set, filled from the saved files.
            dStaticList.DataSet = new DataSet("codelists");
            // Load reads back what Save wrote.
            dStaticList.Load();

            DataTable fuel = dStaticList.DataSet.Tables["fuel"];
            // After the merge and reload the fuel table holds three rows, in this order.
            Assert.Equal(new[] { "F1", "F2", "F3" }, new[] { fuel.Rows[0]["vendor_no"], fuel.Rows[1]["vendor_no"], fuel.Rows[2]["vendor_no"] });
            // The CRC of the last Set survives the reload.
            Assert.Equal("4712", dStaticList.CRC);
            Assert.Equal("P1", dStaticList.GetFirstEPServiceType());

            int onCust = -1, offCust = -1, onNonCust = -1, offNonCust = -1;
            bool tipStop = true;
            // The outputs start at -1 and true, so the assertions prove BulkItems wrote every one
            // of them.
            dStaticList.BulkItems("D2", ref onCust, ref offCust, ref onNonCust, ref offNonCust, ref tipStop);
            Assert.Equal(new[] { 0, 1, 0, 0 }, new[] { onCust, offCust, onNonCust, offNonCust });
            Assert.False(tipStop);

            Assert.Single(dStaticList.Checklists.StartRunChecklist);
            Assert.Equal("Truck", dStaticList.Checklists.StartRunChecklist[0].Name);
            Assert.Equal(3, dStaticList.Checklists.StartRunChecklist[0].Items.Count);
        }

        [Fact]
        public void ChecklistsNeedTheirMandatoryItems()
        {
            LoadCodes();
            // Builds the checklists from the loaded codes before they are verified.
            dStaticList.Checklists.Load();
            ChecklistManager lists = dStaticList.Checklists;

            ValidationResult start = lists.VerifyStartRunChecklist();
            Assert.True(start.HasError);
            string message = start.GetAllErrorMessages();
            Assert.Contains("--- Truck ---", message);
            Assert.Contains("Brakes tested", message);
            Assert.Contains("Tyres", message);
            Assert.DoesNotContain("Radio", message);
            Assert.True(lists.VerifyEndRunChecklist().HasError);

            var items = lists.StartRunChecklist[0].Items;
            items[0].IsChecked = true;
            var tyres = Assert.IsType<ChoiceCheckItem>(items[1]);
            Assert.Equal(new[] { "Good", "Worn" }, tyres.PredefinedChoices.ConvertAll(c => c.Description).ToArray());
            // Picking Worn, the second of the two choices, counts as an answer.
            tyres.Answer = tyres.PredefinedChoices[1];

            Assert.True(lists.VerifyStartRunChecklist().AllGood);
            lists.EndRunChecklist[0].Items[0].IsChecked = true;
            Assert.True(lists.VerifyEndRunChecklist().AllGood);

            // The job check list of service D1 with waste GEN; an item of an unknown group is dropped.
            CheckItemGroup job = Assert.Single(lists.ChecklistGroups);
            Assert.Equal(new[] { "D1", "GEN" }, new[] { job.ServiceType, job.WasteType });
            Assert.Equal(2, job.Items.Count);
            job.Items[0].IsChecked = true;
            // Only the unchecked second item, Photo taken, is still missing, and its error is
            // filed under the field name "2".
            ValidationResult jobResult = job.VerifyMandatoryItems(lists.ChecklistGroups);
            Assert.Equal("* Photo taken" + System.Environment.NewLine, jobResult.GetAllErrorMessages());
            Assert.NotNull(jobResult.FindByFieldName("2"));
        }
    }
}
