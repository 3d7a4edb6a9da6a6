/*
 * Marks a static class with a locally defined Preserve attribute; its static constructor
 * references the Akavache SQLite blob cache type and throws whenever run.
 */
using System;
using Akavache.Sqlite3;
using Plugin.CurrentActivity;

namespace TALDEVAN.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
    
    public class PreserveAttribute : Attribute { }
}
