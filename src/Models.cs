/*
 * Defines the data model: a context with five row sets that DbContext loads when built and writes
 * back on SaveChanges.
 */
using System.Data.Entity;

namespace WebApplication3.Models
{
    /// <summary>
    /// The class name picks the JSON file that DbContext reads and writes, so renaming it switches
    /// files.
    /// </summary>
    public class Database1Entities1 : DbContext
    {
        public DbSet<Admin> Admins { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Game> Games { get; set; }
        public DbSet<Fav> Favs { get; set; }
        public DbSet<Request> Requests { get; set; }
    }

    /// <summary>
    /// Admin has no Id, so SaveChanges never numbers admin rows.
    /// </summary>
    public class Admin
    {
        public string Name { get; set; }
        public string Pass { get; set; }
    }

    public class User
    {
        /// <summary>
        /// SaveChanges gives a row left at 0 the set's highest Id plus one: next to Ids 1 and 2, it
        /// gets 3.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Pass { get; set; }
        public string Addr { get; set; }
        public int CPU { get; set; }
        public int Ram { get; set; }
        public int GPU { get; set; }
    }

    public class Game
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int CPU { get; set; }
        public int GPU { get; set; }
        public int RAM { get; set; }
    }

    public class Fav
    {
        public int Id { get; set; }
        public int Uid { get; set; }
        public int Gid { get; set; }
    }

    public class Request
    {
        public int Id { get; set; }
        public int Uid { get; set; }
        public string Name { get; set; }
    }
}
