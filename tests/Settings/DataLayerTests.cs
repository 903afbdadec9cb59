/*
 * Runs the data layer against the test database from TestDatabase. Notes are added, edited,
 * counted, listed and deleted, and settings are read and updated by name. It also checks that a
 * new database holds one setting per group name, with the Groups and Settings enums agreeing, plus
 * the reload interval.
 */
using System;
using System.Linq;
using CoreLibrary;
using ValsaTra.Library.Utility;
using Xunit;

namespace Tests.Settings
{
    public class DataLayerTests : TestDatabase
    {
        [Fact]
        public void NotesAreAddedListedChangedCountedAndDeleted()
        {
            var first = new BEPost(0, "buy milk", "");
            var second = new BEPost(0, "call Bo", "group_2");
            Data.AddPost(first);
            Data.AddPost(second);
            // AddPost writes the new id back into the object it was given.
            Assert.True(first.Post_Id > 0);
            Assert.NotEqual(first.Post_Id, second.Post_Id);

            Data.UpdatePostTextById(first.Post_Id, "buy bread");
            Data.UpdatePostGroupById(first.Post_Id, "group_3");
            Data.UpdatePostGroupById(second.Post_Id, "");
            Assert.Equal(2, Data.GetNotesCount());
            var stored = Data.GetAllPosts();
            // GetAllPosts returns the notes in the order they were added here, and an empty group
            // is stored and read back as an empty string.
            Assert.Equal(new[] { "buy bread|group_3", "call Bo|" }, stored.Select(p => p.Post_Text + "|" + p.Post_Group));
            Assert.Equal(new[] { first.Post_Id, second.Post_Id }, stored.Select(p => p.Post_Id));

            Data.DeletePostById(first.Post_Id);
            Assert.Equal(1, Data.GetNotesCount());
            Assert.Equal(second.Post_Id, Data.GetAllPosts().Single().Post_Id);
        }

        [Fact]
        public void AutoDisplayIsReadAndWritten()
        {
            // A new database starts AutoDisplay at 1, and the update reports success with true.
            Assert.Equal("1", Data.GetSettingsByName("AutoDisplay").SettingValue);
            Assert.True(Data.UpdateSettingsValueByName("AutoDisplay", "0"));
            Assert.Equal("0", Data.GetSettingsByName("AutoDisplay").SettingValue);
        }

        [Fact]
        public void SettingsThatDoNotExistAreNullAndNotUpdated()
        {
            Assert.Null(Data.GetSettingsByName("no_such_setting"));
            // Updating a missing name returns false and does not create the setting.
            Assert.False(Data.UpdateSettingsValueByName("no_such_setting", "x"));
            Assert.Null(Data.GetSettingsByName("no_such_setting"));
        }

        [Fact]
        public void ANewDatabaseHoldsEveryGroupTheNotesMenuListsAndTheReloadInterval()
        {
            // Both enums must list the same names in the same order.
            Assert.Equal(Enum.GetNames(typeof(Groups)), Enum.GetNames(typeof(ConfigurationSection.Settings)));
            foreach (var name in Enum.GetNames(typeof(ConfigurationSection.Settings)))
                Assert.NotNull(Data.GetSettingsByName(name));
            Assert.NotNull(Data.GetSettingsByName(Constants.RELOAD_INTERVAL));
        }
    }
}
