/*
 * Data holders for one row of the Posts table and one row of the Settings table, which
 * Post_IT_Access fills and reads.
 */
namespace CoreLibrary
{
    /// <summary>
    /// A stored note.
    /// </summary>
    public class BEPost
    {
        /// <summary>
        /// For a note that has not been stored yet, AddPost overwrites Post_Id with the database
        /// row id.
        /// </summary>
        public BEPost(int postId, string postText, string postGroup)
        {
            Post_Id = postId;
            Post_Text = postText;
            Post_Group = postGroup;
        }

        public int Post_Id { get; set; }
        public string Post_Text { get; set; }
        public string Post_Group { get; set; }
    }

    /// <summary>
    /// A stored setting.
    /// </summary>
    public class BESettings
    {
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }
}
