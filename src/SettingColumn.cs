/*
 * Persists the application's settings as one LiteDB document in a per-user database file.
 * SettingColumn is the stored shape. Storage opens the database once, keeps that document in
 * memory and exposes its fields as properties whose setters change the in-memory copy and then
 * write the whole document back. After construction, reads come only from the in-memory copy.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SmartConnection
{
    /// <summary>
    /// Stored document shape; the initializers give a fresh record the VPN service, UDP for OpenVPN
    /// and L2TP for VPN, while Language keeps its enum default.
    /// </summary>
    public class SettingColumn
    {
        public Guid ID { get; set; }
        public JUserAccount UserAccount { get; set; }
        public AppSettings AppSettings { get; set; }
        public List<Server> Servers { get; set; }
        public List<ServiceInfo> Services { get; set; }
        public string Announcement { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Languages Language { get; set; }
        public Services Service { get; set; } = SmartConnection.Services.VPN;
        public OpenVPN.Protocols OpenVPN_Protocol { get; set; } = OpenVPN.Protocols.UDP;
        public VPN.Protocols VPN_Protocol { get; set; } = VPN.Protocols.L2TP;
    }
    public class Storage
    {
        private ILiteCollection<SettingColumn> LiteCollection { get; set; }
        private SettingColumn Column { get; set; }
        /// <summary>
        /// Each setter assigns and then calls Sync, so setting N properties in a row performs N
        /// full-document updates.
        /// </summary>
        public JUserAccount UserAccount { get => Column.UserAccount; set { Column.UserAccount = value; Sync(); } }
        public List<Server> Servers { get => Column.Servers; set { Column.Servers = value; Sync(); } }
        public List<ServiceInfo> Services { get => Column.Services; set { Column.Services = value; Sync(); } }
        public AppSettings Settings { get => Column.AppSettings; set { Column.AppSettings = value; Sync(); } }
        public string Announcement { get => Column.Announcement; set { Column.Announcement = value; Sync(); } }
        public string Username { get => Column.Username; set { Column.Username = value; Sync(); } }
        public string Password { get => Column.Password; set { Column.Password = value; Sync(); } }
        public Languages Language { get => Column.Language; set { Column.Language = value; Sync(); } }
        public Services Service { get => Column.Service; set { Column.Service = value; Sync(); } }
        public OpenVPN.Protocols OpenVPN_Protocol { get => Column.OpenVPN_Protocol; set { Column.OpenVPN_Protocol = value; Sync(); } }
        public VPN.Protocols VPN_Protocol { get => Column.VPN_Protocol; set { Column.VPN_Protocol = value; Sync(); } }

        public Storage()
        {
            // The database lives at ApplicationData\App.Name\App.Name.db, and the folder is
            // created on first run.
            string FolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App.Name);
            if (Directory.Exists(FolderPath) == false)
            {
                Directory.CreateDirectory(FolderPath);
            }
            string Path = $@"{FolderPath}\{App.Name}.db";
            LiteDatabase database = new LiteDatabase(Path);
            LiteCollection = database.GetCollection<SettingColumn>("SettingColumn");
            // A read failure is treated as an unreadable database: the handle is released so the
            // file can be deleted, and the app restarts.
            try
            {
                Column = LiteCollection.FindAll().FirstOrDefault();
            }
            catch
            {
                database.Dispose();
                File.Delete(Path);
                App.Restart();
            }
            // On an empty collection a default document is inserted and read back, so Column holds
            // the record as stored.
            if (Column == null)
            {
                LiteCollection.Insert(new SettingColumn());
                Column = LiteCollection.FindAll().First();
            }
            // UserAccount is non-null after construction even when the stored record has none;
            // this default is not saved until the next Sync.
            if (Column.UserAccount == null)
            {
                Column.UserAccount = new JUserAccount();
            }
        }
        public void Sync()
        {
            LiteCollection.Update(Column);
        }
        /// <summary>
        /// Copies four fields from a RootObject and saves them with a single update rather than
        /// four through the property setters.
        /// </summary>
        public void Sync(RootObject Root)
        {
            Column.Servers = Root.Servers;
            Column.UserAccount = Root.UserAccount;
            Column.AppSettings = Root.AppSettings;
            Column.Services = Root.Services;
            LiteCollection.Update(Column);
        }
    }
}
