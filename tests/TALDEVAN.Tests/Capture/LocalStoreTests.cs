/*
 * Exercises the shared LocalStoreService. Records are stored by key, read back by key or by type,
 * expire, are deleted, and outlive a shutdown and restart.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Services;
using Xunit;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tests.Capture
{
    public class LocalStoreTests
    {
        [Fact]
        public async Task RecordsRoundTripByKeyAndTypeExpireAndSurviveShutdown()
        {
            var store = LocalStoreService.Instance;
            var evt = new EventSubmitModel { RefType = "HBN", RefNumber = "H-1" };
            await store.PutRecord(evt.GetKey(), evt);
            // Its expiry is a second in the past, so reading it must give null.
            await store.PutRecord("Expired", "old", DateTimeOffset.Now.AddSeconds(-1));
            await store.PutRecord("Gone", "x");

            Assert.Equal("H-1", (await store.GetRecord<EventSubmitModel>(evt.GetKey())).RefNumber);
            Assert.Contains(await store.GetAllRecords<EventSubmitModel>(), e => e.Id == evt.Id);
            Assert.Null(await store.GetRecordOrDefault<string>("Expired"));
            await store.DeleteRecord("Gone");
            Assert.Null(await store.GetRecordOrDefault<string>("Gone"));

            // OnSleep shuts the store down, OnResume starts it again.
            await store.Shutdown();
            store.Start();
            // Records written before Shutdown are still there after Start.
            Assert.Equal("HBN", (await store.GetRecord<EventSubmitModel>(evt.GetKey())).RefType);
            await store.PutRecord("AfterResume", 7);
            // Writes work again after the restart, here with a value type.
            Assert.Equal(7, await store.GetRecordOrDefault<int>("AfterResume"));
        }
    }
}
