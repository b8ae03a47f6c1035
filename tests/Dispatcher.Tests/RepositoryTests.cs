using System;
using System.Threading;
using Xunit;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

namespace Dispatcher.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// D4: persistent data set on the dispatcher the add-on started is stored through the SQL
        /// repository of its configured connection, and a dispatcher started on a new repository
        /// reloads the item with that data (and without the transient data); once removed, the item
        /// leaves the repository and a new dispatcher does not reload it.
        /// </summary>
        [Fact]
        public void PersistentItemDataIsStoredAndReloaded()
        {
            var dispatcher = DispatcherHost.Dispatcher;
            var settings = DispatcherHost.Definition.ExtraSettings;
            string itemId = "d4-" + Guid.NewGuid().ToString("N");
            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Agent, itemId, null));
            Assert.True(dispatcher.SetItemData(DispatcherItemTypes.Agent, itemId, "Skills", new[] { "fr", "nl" }, true));
            Assert.True(dispatcher.SetItemData(DispatcherItemTypes.Agent, itemId, "Note", "kept", true));
            Assert.True(dispatcher.SetItemData(DispatcherItemTypes.Agent, itemId, "Transient", "dropped"));

            var repository = new DispatcherSqlRepository(new HttpDomainSettings("d4", null, null),
                new DBConnectionProperties(settings["connectionstring"]), settings["tablename"]);
            for (int i = 0; i < 50 && !"kept".Equals(repository.Retrieve(DispatcherItemTypes.Agent, itemId, "Note")); i++)
                Thread.Sleep(200);
            var reloaded = new MainDispatcher(repository);
            Assert.Equal(new[] { "fr", "nl" }, reloaded.GetItemData(DispatcherItemTypes.Agent, itemId, "Skills"));
            Assert.Equal("kept", reloaded.GetItemData(DispatcherItemTypes.Agent, itemId, "Note"));
            Assert.Null(reloaded.GetItemData(DispatcherItemTypes.Agent, itemId, "Transient"));

            Assert.True(dispatcher.RemoveItem(DispatcherItemTypes.Agent, itemId));
            for (int i = 0; i < 150 && repository.Retrieve(DispatcherItemTypes.Agent, itemId, "Note") != null; i++)
                Thread.Sleep(200);
            Assert.Null(new MainDispatcher(repository).GetItemData(DispatcherItemTypes.Agent, itemId, "Note"));
        }
    }
}
