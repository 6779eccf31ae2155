/*
 * Checks the add-in against the in-memory host: that Initialize wires in the host as application,
 * mbx and event source, that handing the open tables over twice lists each only once, and that the
 * message strings load from the embedded resources.
 */
using MapInfo.Types;
using RegisterVector;
using RegisterVector.Properties;
using Xunit;

namespace RegisterVector.Tests
{
    public class AddInTests
    {
        [Fact]
        public void InitializeJoinsTheMbxApplicationAndTheHostEvents()
        {
            var host = new StandInHost();
            var addIn = new MapInfoProRegVecAddIn();

            addIn.Initialize(host, "RegisterVector.mbx");

            Assert.Same(host, addIn.MapInfoApplication);
            Assert.Same(host, addIn.ThisApplication);
            Assert.Same(host, addIn.MapInfoEvent);
            Assert.Empty(addIn.OpenTables);
        }

        [Fact]
        public void EachHandOverListsTheOpenTablesOnce()
        {
            var addIn = new MapInfoProRegVecAddIn();
            addIn.Initialize(new StandInHost(), "RegisterVector.mbx");
            var tables = new[] { "Parcels", "Roads" };

            // ShowMainWindow has the mbx hand the tables over each time it is run.
            addIn.GetOpenTables(tables, tables.Length);
            // After this second hand-over of the same two tables, the list must still read
            // Parcels, Roads and not hold four entries.
            addIn.GetOpenTables(tables, tables.Length);

            Assert.Equal(tables, addIn.OpenTables);
        }

        [Fact]
        public void TheMessageStringsResolveFromTheEmbeddedResources()
        {
            Assert.Equal("About RegVec2", Resources.About_Title);
            Assert.StartsWith("This is a Discover addin", Resources.About_Text);
            Assert.Equal("the author and help contact of this addin", Resources.About_Text2);
            Assert.Equal("Thanks for using this addin.", Resources.About_Text3);
            Assert.StartsWith("Open a map window", Resources.NoOpenMapsErrorMsg);
            Assert.Equal("Press the Finish button.", Resources.DropPtsErrorMsg2);
            Assert.Equal("Close the dialog first by pressing the Close button.", Resources.FinishErrorMsg);
        }
    }
}
