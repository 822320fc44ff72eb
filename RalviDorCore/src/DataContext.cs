using System;
using System.IO;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using SQLite;

namespace RalviDor.Core
{
    /// <summary>
    /// One process-wide holder of the local SQLite connection.
    /// </summary>
    public class DataContext
    {
        /// <summary>
        /// The file aut.db sits in the app's personal folder and is opened when the single instance
        /// is built.
        /// </summary>
        public readonly SQLiteAsyncConnection DB =
            new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "aut.db"));

        private static volatile DataContext instance;
        private static object syncLock = new object();

        private DataContext()
        {
            
        }

        public static DataContext Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed it from building two
                // instances.
                if (instance == null)
                {
                    lock (syncLock)
                    {
                        if (instance == null)
                        {
                            var context = new DataContext();
                            // Wait blocks the calling thread until the tables exist, so the first
                            // access to Instance is slow and does database work on the caller's
                            // thread. Creating tables that already exist keeps their data. The
                            // instance is published only once its tables exist.
                            context.DB.CreateTablesAsync<UserAction, ChatMessage, ChatChannel, UserScan, UserPurchase>().Wait();
                            context.DB.CreateTablesAsync<IngredientDescription, StuffDescription, AssignProductList, SystemRewardEvent>().Wait();
                            instance = context;
                        }
                    }
                }

                return instance;
            }
        }
    }
}
