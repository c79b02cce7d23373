// Stand-in for the members of Entity Framework 6 (System.Data.Entity) that the project calls: no EF6 provider for a database that runs here is served.
// A DbContext keeps the rows of its DbSet properties in one JSON file, App_Data/<context's class name>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace System.Data.Entity
{
    public class DbContext : IDisposable
    {
        static readonly object Lock = new object();
        readonly string path;

        public DbContext()
        {
            path = Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), GetType().Name + ".json");
            lock (Lock)
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), this);
            }
        }

        // The rows are read at construction and written at SaveChanges: nothing stays open.
        public void Dispose()
        {
        }

        public DbEntityEntry Entry(object entity)
        {
            return new DbEntityEntry();
        }

        // Gives each new row of a set with an Id the next free Id, then writes all sets to the file.
        public void SaveChanges()
        {
            foreach (var rows in GetType().GetProperties().Select(p => p.GetValue(this)).OfType<IEnumerable<object>>())
            {
                var id = rows.Select(r => r.GetType().GetProperty("Id")).FirstOrDefault();
                if (id == null)
                {
                    continue;
                }
                int next = rows.Max(r => (int)id.GetValue(r)) + 1;
                foreach (var row in rows.Where(r => (int)id.GetValue(r) == 0))
                {
                    id.SetValue(row, next++);
                }
            }
            lock (Lock)
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }
    }

    public class DbSet<T> : List<T>
    {
    }

    public class DbEntityEntry
    {
        public EntityState State { get; set; }
    }

    public enum EntityState
    {
        Modified
    }
}
