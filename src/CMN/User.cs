namespace CMN
{
    /// <summary>
    /// A user of the users table. Current is set by the host program after its own sign-in.
    /// </summary>
    public class User
    {
        public static User Current { get; set; }

        public uint Id { get; private set; }
        public string Name { get; private set; }

        public User(uint id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The user with that id from the local database, null when there is none.
        /// </summary>
        public static User GetUser(uint id)
        {
            var rows = new DBRecord.Item.List_t();
            if (!DBRecord.Item.LoadList(DB.Command("select id,name from users where id=@id", Adapt.Open, null, "id", id), rows)
                || rows.Count == 0)
            {
                return null;
            }
            return new User(rows[0].getUInt("id"), rows[0].getString("name"));
        }
    }
}
