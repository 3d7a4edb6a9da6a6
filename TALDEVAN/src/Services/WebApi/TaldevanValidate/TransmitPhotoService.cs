using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Models.Validate;
using TaldevanValidateUpload = TALDEVAN.Models.Validate.EspValidateUpload;
using Xamarin.Forms;
using TALDEVAN.Tools;
using TALDEVAN.i18n;

namespace TALDEVAN.Services.WebApi.TaldevanValidate
{

    /// <summary>
    /// This class handles uploading validation event content. It stores the upload event in a
    /// "persistent queue" and a worker task sends the queued items in turn. The uploaded items 
    /// will be removed from the queue on successful upload.
    /// </summary>
    public sealed class TransmitPhotoService : SingletonBase<TransmitPhotoService>
    {
        // The queue used to hold the list of upload items
        private readonly BlockingCollection<TaldevanValidateUpload> _uploadQueue = new BlockingCollection<TaldevanValidateUpload>();
        // The threads for this system
        const int _threadCount = 1;
        /// <summary>
        /// With one worker, items are sent strictly one at a time in queue order.
        /// </summary>
        readonly Task[] workers = new Task[_threadCount];
        public Task Completion { get { return Task.WhenAll(workers); } }
        /// <summary>
        /// This is the badge count. AddToQueue, the worker and ItemsRemaining all change it, and
        /// ItemsRemaining resets it to the stored record count.
        /// </summary>
        public int QueueLength { get; private set; }

        public TransmitPhotoService()
        {

            // Start the task processing thread
            for (int i = 0; i < _threadCount; ++i)
            {
                int workerId = i;    // Created so lambda captures correctly
                // The async lambda makes this an async void action. The Task finishes at the first
                // await, so Completion does not wait for the loop to end.
                var myTask = new Task(async () => await WorkerProcess(workerId));
                workers[i] = myTask;
                myTask.Start();
            }

        }//End of constructor

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Loads the persistent queue with upload records from the store
        /// </summary>
        /// <returns></returns>
        public async Task LoadQueue()
        {

            try
            {

                // This call is made for its side effect of setting QueueLength from the store
                // before the records are queued again.
                var queueCount = await ItemsRemaining();

                var q = await LocalStoreService.Instance.GetAllRecords<TaldevanValidateUpload>();

                foreach (var item in q)
                {
                    // SaveAsNew is false because these records are already stored. Saving them
                    // again would double count the badge.
                    await AddToQueue(item, false);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }

        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// Adds upload items to the queue.
        /// 
        /// </summary>
        /// <param name="item">The record to be placed in the upload queue</param>
        /// <param name="SaveAsNew">Save this to the persistent store?. If the record is already in the queue. Don't save
        /// but add to in-memory queue. Don't add a record to the in-memory queue if it is already there
        /// </param>
        /// <returns></returns>
        public async Task AddToQueue(TaldevanValidateUpload item, bool SaveAsNew = true)
        {

            try
            {

                // Search the existing records to see if we have this item in the queue
                // THe save/restore view seems to enter the same record multiple times
                if (_uploadQueue.Any(x => x.Id == item.Id)) return; // Don't add this since it's already there

                //If we are saving to the persistent store
                if (SaveAsNew)
                {
                    // Increment the queue counter to update the queue badge
                    QueueLength++;

                    // Create the record in the persisten upload queue
                    await LocalStoreService.Instance.PutRecord(item.Id.ToString(), item);

                    // tell the app to update the queue badge
                    MessagingCenter.Send<App, int>(App.Current, "UpdateBadge", QueueLength);
                }

                // Add to the transmit queue
                _uploadQueue.Add(item);

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }

        }//End of method

        //------------------------------------------------------------------------------------
        /// <summary>
        /// This is executed in the task thread.
        /// 
        /// </summary>
        /// <param name="workerId">The number of this thread</param>
        /// <returns></returns>
        private async Task WorkerProcess(int workerId)
        {

            try
            {
                // GetConsumingEnumerable blocks until an item arrives. The loop never ends because
                // the collection is never marked complete.
                foreach (TaldevanValidateUpload item in _uploadQueue.GetConsumingEnumerable())
                {
                    // Errors per item are swallowed so that one bad upload does not stop the
                    // worker. A failed item stays in the store but is not queued again until
                    // LoadQueue runs.
                    try
                    {
                        // Call the web service to transmit the upload item
                        var returnValue = await EventValidationService.Instance.Submit(item);

                        // If we succeeded in deploying the photos to the server
                        if (returnValue.isValid)
                        {
                            // Mark this as hendled in the upload persistent queue database
                            await LocalStoreService.Instance.DeleteRecord(item.Id.ToString());

                            // If we're the last queue item wipe out the database
                            if (_uploadQueue.Count == 0 && await ItemsRemaining() == 0)
                            {
                                // Notify staff the upload succeeded
                                Extensions.ToToast(TALDEVANResource.validationPageSubmissionSucceed, Interfaces.ToastNotificationType.Info);

                                // thin out the database. We don't need old items
                                QueueLength = 0;
                                await LocalStoreService.Instance.CompactDatabase();

                            }
                            else
                            { 
                                // If ItemsRemaining ran just above, the decrement applies to the
                                // store count it set.
                                QueueLength--;
                            }

                            // tell the app to update the queue badge
                            MessagingCenter.Send<App, int>(App.Current, "UpdateBadge", QueueLength);

                        }

                    } catch (Exception e)
                    {
                    }

                    
                } // End of foreach uploade item in the queue

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }

        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// Used to determine if the on-disk upload queue has items
        /// </summary>
        /// <returns></returns>
        public async Task<int> ItemsRemaining()
        {

            try
            {

                // Get all the records we have to process from the persistent queue
                var q = await LocalStoreService.Instance.GetAllRecords<TaldevanValidateUpload>();

                // IEnumerable works here
                int count = q.Count();
                // The badge is set to the real stored count, which corrects any drift from the
                // counter changes.
                QueueLength = count;
                return count;

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }

        } //End of call

    }//End of class

}
