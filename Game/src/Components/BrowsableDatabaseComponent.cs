/*
 * Gives a component a spreadsheet database chosen by file path, for subclasses that react when its
 * tables load. Setting DatabasePath looks the database up and swaps it in through the private
 * Database setter. That setter moves the TablesLoaded subscription only once the component is
 * created and calls OnDatabaseTableLoaded right away. OnCreate repeats the lookup and subscribes,
 * and OnDestroy unsubscribes.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Util;
namespace Game.Components
{
    [Component("BrowsableDatabase", true)]
    public class BrowsableDatabaseComponent : Component
    {
        private string databasePath;
        [FileName("Excel Sheet", "*.xls;*.xlsx;*.xlsm")]
        public string DatabasePath
        {
            get
            {
                return databasePath;
            }
            set
            {
                databasePath = value;
                // A new path replaces the database at once, so subclasses are notified through the
                // setter on every path change.
                Database = Database.GetDatabase(value);
            }
        }

        private Database database;

        [System.ComponentModel.Browsable(false)]
        [Ixtarex.Templates.TemplateIgnore(true)]
        [PassCheckSum]
        public Database Database
        {
            get
            {
                return database;
            }
            private set
            {
                if (database != value)
                {
                    // Before creation no handler is attached here, because OnCreate attaches it.
                    if (Created)
                    {
                        if (database != null)
                        {
                            database.TablesLoaded -= OnDatabaseTableLoaded;
                        }

                        if (value != null)
                        {
                            value.TablesLoaded += OnDatabaseTableLoaded;
                        }
                    }
                    database = value;
                    // Called directly so subclasses see the new database, including null, without
                    // waiting for a TablesLoaded event.
                    OnDatabaseTableLoaded(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to read tables, and must allow for a
        /// null Database.
        /// </summary>
        protected virtual void OnDatabaseTableLoaded(object sender, EventArgs e)
        {
        }

        protected override void OnCreate()
        {
            Database = Database.GetDatabase(DatabasePath);
            if (database != null)
            {
                database.TablesLoaded += OnDatabaseTableLoaded;
            }
        }

        protected override void OnDestroy()
        {
            // Detaching the handler keeps the shared database from calling back into a destroyed
            // component.
            if (database != null)
            {
                database.TablesLoaded -= OnDatabaseTableLoaded;
            }
        }
    }
}
