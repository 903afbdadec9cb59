/*
 * Shows sticky-note posts in a list box inside a custom taskbar balloon, and lets the user edit,
 * add, delete and group them, saving each change through the Post_IT_Access singleton. On load it
 * reads all posts into an in-memory list, builds a checkable group menu from setting names, and
 * binds the list box to that list. When a note's text box gets focus, its post is stored in
 * mnuGroups.Tag, and the add, delete and group handlers act on that post. A Post_Id of 0 marks a
 * post not yet stored and a positive Id a stored one, so each save either adds the post or updates
 * it by Id. After each change to the list the code calls BindPostLists so the list box shows the
 * list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using CoreLibrary;
using Hardcodet.Wpf.TaskbarNotification;

namespace ZalvaTor
{
    public partial class Post_It : UserControl
    {
        /// <summary>
        /// Set to true by OnBalloonClosing once the balloon starts closing.
        /// </summary>
        public bool isClosing { get; set; }

        const int RECTANGLE_HEIGHT = 10;
        const int RECTANGLE_WIDTH = 10;
        /// <summary>
        /// btnAdd_Click and txtPost_KeyDown compare GetNotesCount() against this before offering
        /// another blank note.
        /// </summary>
        const int NOTES_LIMIT = 4;

        /// <summary>
        /// In-memory posts used as the list box's DataContext; blank posts are inserted here with
        /// Id 0 before they are stored.
        /// </summary>
        private List<BEPost> lstBEPostObj;
        /// <summary>
        /// Cache for the list box's inner ScrollViewer, filled on first use by ListBoxScroller.
        /// </summary>
        private ScrollViewer _ListBoxScroller;
        /// <summary>
        /// Scratch reference to the post a handler is working on; each handler reassigns it before
        /// reading it.
        /// </summary>
        private BEPost bePostObj;
        /// <summary>
        /// The "AutoDisplay" setting record read on load.
        /// </summary>
        private BESettings beSettingsObj;

        /// <summary>
        /// It gives you the TaskbarIcon, used to show the balloon tip.
        /// </summary>
        private TaskbarIcon taskbarIcon
        {
            // Looks up the taskbar icon hosting this control; it is null when the control is not
            // hosted by one, which callers check.
            get { return TaskbarIcon.GetParentTaskbarIcon(this); }
        }

        public Post_It()
        {
            InitializeComponent();
            // All state stays null until Post_It_Loaded fills it.
            _ListBoxScroller = null;
            lstBEPostObj = null;
            beSettingsObj = null;
            bePostObj = null;
        }

        /// <summary>
        /// Attached property: setting it to true on an element moves keyboard focus there, so XAML
        /// can request focus through a binding; setting false does nothing.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(Post_It),
            new PropertyMetadata(false, IsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Searches the visual tree on first access; if no ScrollViewer is found yet, the cache
        /// stays null and the search repeats on the next access.
        /// </summary>
        private ScrollViewer ListBoxScroller
        {
            get
            {
                if (_ListBoxScroller == null)
                    SetScrollViewerOfListBox();

                return _ListBoxScroller;
            }
        }

        /// <summary>
        /// The target must be a UIElement, since it is cast to one when the value turns true.
        /// </summary>
        private static void IsFocusedChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((UIElement)obj).Focus();
            }
        }

        /// <summary>
        /// Closes the balloon through the hosting taskbar icon; without one, the click does
        /// nothing.
        /// </summary>
        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (taskbarIcon != null)
            {
                taskbarIcon.SetCustomBalloon(this);
                taskbarIcon.CloseBalloon();
            }
        }

        /// <summary>
        /// Runs when the fade-out ends: it closes the hosting Popup and resets the balloon
        /// position, and acts only when the parent is a Popup.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            Popup popup = this.Parent as Popup;

            if (popup != null)
            {
                popup.IsOpen = false;

                if (taskbarIcon != null)
                    taskbarIcon.ResetCustomBalloonPosition();
            }
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            isClosing = true;
        }

        protected void Post_It_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: posts are loaded before binding, and the menu is built before any
            // post can be grouped.
            lstBEPostObj = Post_IT_Access.Instance.GetAllPosts();

            // A null result becomes an empty list so later Insert, Remove and IndexOf calls work.
            if (lstBEPostObj == null)
                lstBEPostObj = new List<BEPost>();

            BindMenuItems();
            // Index 0 selects the first post; with no posts the selection step is skipped.
            BindPostLists(0);

            beSettingsObj = Post_IT_Access.Instance.GetSettingsByName("AutoDisplay");

            if (beSettingsObj != null)
            {
                // A stored value of 1 checks the menu item and any other number unchecks it; text
                // that is not a number makes Convert.ToInt32 throw.
                mnuAutoDisp.IsChecked = (Convert.ToInt32(beSettingsObj.SettingValue) == 1) ? true : false;
            }
        }

        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem groupItem = e.Source as MenuItem;

            // IsPressed limits this to user clicks; items unchecked in code by
            // ResetIsCheckedProperty or mnuGroups_GotFocus do not clear the group.
            if (groupItem != null && groupItem.IsPressed)
            {
                bePostObj = mnuGroups.Tag as BEPost;
                if (bePostObj != null)
                {
                    // The cleared group is saved only for stored posts; an unsaved post keeps it
                    // in memory until AddPost.
                    bePostObj.Post_Group = "";
                    if (bePostObj.Post_Id > 0)
                        Post_IT_Access.Instance.UpdatePostGroupById(bePostObj.Post_Id, bePostObj.Post_Group);

                    // Rebinding at the post's own index keeps it selected.
                    BindPostLists(lstBEPostObj.IndexOf(bePostObj));
                }
            }
        }

        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {            
            MenuItem groupItem = e.Source as MenuItem;

            if (groupItem != null && groupItem.IsPressed)
            {
                bePostObj = mnuGroups.Tag as BEPost;
                if (bePostObj != null)
                {
                    // The group name is the SettingName of the clicked item's BESettings tag.
                    bePostObj.Post_Group = (groupItem.Tag as BESettings).SettingName;
                    if (bePostObj.Post_Id > 0)
                        Post_IT_Access.Instance.UpdatePostGroupById(bePostObj.Post_Id, bePostObj.Post_Group);

                    BindPostLists(lstBEPostObj.IndexOf(bePostObj));
                }

                // Unchecks every other item, so at most one group is checked, even when no post
                // has focus.
                ResetIsCheckedProperty(groupItem);
            }
        }

        private void txtPost_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtPostObj = e.Source as TextBox;
            if (txtPostObj != null && (txtPostObj.Tag as BEPost) != null)
            {
                // The text box's Tag is its post; selecting it and storing it in mnuGroups.Tag
                // makes it the target of add, delete and group actions.
                lbPostLists.SelectedIndex = ((CollectionView)lbPostLists.Items).IndexOf((txtPostObj.Tag as BEPost));
                mnuGroups.Tag = (txtPostObj.Tag as BEPost);
            }
        }
        
        /// <summary>
        /// Syncs check marks with the focused post's group without regard to case; for example,
        /// Post_Group "Work" checks the item whose setting name is "work", and an empty group
        /// unchecks all items.
        /// </summary>
        private void mnuGroups_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mnuGroups.Tag != null)
            {
                bePostObj = (BEPost)mnuGroups.Tag;

                foreach (MenuItem item in mnuGroups.Items)
                {
                    if (!String.IsNullOrEmpty(bePostObj.Post_Group) && (item.Tag as BESettings).SettingName.ToLower() == bePostObj.Post_Group.ToLower())
                        item.IsChecked = true;
                    else
                        item.IsChecked = false;
                }
            }
            else
                ResetIsCheckedProperty(null);
        }
        
        private void mnuAutoDisp_Click(object sender, RoutedEventArgs e)
        {
            // Written as text 1 or 0, matching the parse in Post_It_Loaded.
            int autoDisplay = mnuAutoDisp.IsChecked ? 1 : 0;

            Post_IT_Access.Instance.UpdateSettingsValueByName("AutoDisplay", autoDisplay.ToString());
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // All keys are ignored while no ScrollViewer has been found.
            if (ListBoxScroller != null)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        if (lbPostLists.DataContext != null && lbPostLists.SelectedIndex > 0)
                        {
                            // Saves the selected post before the selection moves so its edits are
                            // not lost; the bound checks keep the index between 0 and Count - 1.
                            UpdatePosts(lbPostLists.SelectedItem);
                            lbPostLists.SelectedIndex = lbPostLists.SelectedIndex - 1;
                        }
                        break;
                    case Key.Down:
                        if (lbPostLists.DataContext != null && lbPostLists.SelectedIndex < ((CollectionView)lbPostLists.Items).Count - 1)
                        {
                            UpdatePosts(lbPostLists.SelectedItem);
                            lbPostLists.SelectedIndex = lbPostLists.SelectedIndex + 1;
                        }
                        break;
                    case Key.Next:         // PgDn is pressed
                        // PgDn and PgUp jump to the ends of the list rather than paging.
                        ListBoxScroller.ScrollToBottom();
                        break;

                    case Key.Prior:         // PgUp is pressed
                        ListBoxScroller.ScrollToTop();
                        break;
                    default:
                        break;
                }
            }
        }

        #region CRUD Events
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            bePostObj = mnuGroups.Tag as BEPost;

            // With no focused post, a blank post is put at the top and selected without checking
            // the limit.
            if (bePostObj == null)
            {
                lstBEPostObj.Insert(0, new BEPost(0, "", ""));
                BindPostLists(0);
            }
            else
            {
                // The focused post is saved first: added if new, its text updated if stored.
                if (bePostObj.Post_Id == 0)
                    Post_IT_Access.Instance.AddPost(bePostObj);
                else if (bePostObj.Post_Id > 0)
                    Post_IT_Access.Instance.UpdatePostTextById(bePostObj.Post_Id, bePostObj.Post_Text);

                // For example, if GetNotesCount() returns 4 after the save, 4 < 4 is false, so no
                // blank post is added and the message is shown.
                if (Post_IT_Access.Instance.GetNotesCount() < NOTES_LIMIT)
                {
                    lstBEPostObj.Insert(0, new BEPost(0, "", ""));
                    BindPostLists(0);
                }
                else
                {
                    MessageBox.Show("You can add at most " + NOTES_LIMIT + " notes.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    // No insert happened, so this reselects the post that was just saved.
                    BindPostLists(((CollectionView)lbPostLists.Items).IndexOf(bePostObj));
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            bePostObj = mnuGroups.Tag as BEPost;

            if (bePostObj != null)
            {
                // The index is taken before removal. Deleting the last of 3 items moves it from 2
                // to 1, and deleting the only item gives -1, which BindPostLists treats as no
                // selection.
                int index = ((CollectionView)lbPostLists.Items).IndexOf(bePostObj);

                if (index == ((CollectionView)lbPostLists.Items).Count - 1)
                    index--;

                // Unsaved posts are only removed from memory.
                if (bePostObj.Post_Id > 0)
                    Post_IT_Access.Instance.DeletePostById(bePostObj.Post_Id);

                lstBEPostObj.Remove(bePostObj);
                // Clears the focused post so the next add starts a new note at the top.
                mnuGroups.Tag = null;
                BindPostLists(index);
            }
        }

        private void txtPost_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter saves the note and, below the limit, appends a blank post at the end.
            if (e.Key == Key.Return && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                TextBox txtPostObj = e.Source as TextBox;

                if (txtPostObj != null && txtPostObj.Tag != null)
                {
                    bePostObj = txtPostObj.Tag as BEPost;

                    if (bePostObj.Post_Id == 0)
                        Post_IT_Access.Instance.AddPost(bePostObj);
                    else if (bePostObj.Post_Id > 0)
                        Post_IT_Access.Instance.UpdatePostTextById(bePostObj.Post_Id, bePostObj.Post_Text);

                    if (Post_IT_Access.Instance.GetNotesCount() < NOTES_LIMIT)
                        lstBEPostObj.Insert(lstBEPostObj.Count, new BEPost(0, "", ""));
                    else
                        MessageBox.Show("You can add at most " + NOTES_LIMIT + " notes.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Selects the last post whether or not a new one was added.
                    BindPostLists(lstBEPostObj.Count - 1);
                }
            }
        }

        private void txtPost_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtPostObj = e.Source as TextBox;

            // Saves on leaving the box; UpdatePosts skips new posts with empty text.
            if (txtPostObj != null && (txtPostObj.Tag as BEPost) != null)
                UpdatePosts(txtPostObj.Tag);

        }
        #endregion CRUD Events

        #region Utilities

        private void BindPostLists(int indexValue)
        {
            // The list raises no change notifications, so the DataContext is reassigned and the
            // view refreshed to show inserts and removals.
            lbPostLists.DataContext = lstBEPostObj;
            ((CollectionView)lbPostLists.Items).Refresh();

            // A value of -1 or an empty list skips selection; any other value must be below Count,
            // since it indexes Items.
            if (indexValue > -1 && ((CollectionView)lbPostLists.Items).Count > 0)
            {
                lbPostLists.SelectedIndex = indexValue;
                lbPostLists.ScrollIntoView(lbPostLists.Items[indexValue]);
            }
        }

        private void BindMenuItems()
        {
            // One checkable item is made for each Settings enum name that has a stored setting;
            // names without one are skipped.
            string[] settingNames = Enum.GetNames(typeof(ConfigurationSection.Settings));

            if (settingNames.Length > 0)
            {
                MenuItem groupItem = null;
                BESettings setting = null;

                // Cleared first so a second load does not duplicate items.
                mnuGroups.Items.Clear();

                foreach (var name in settingNames)
                {
                    setting = Post_IT_Access.Instance.GetSettingsByName(name);
                    if (setting != null)
                    {
                        groupItem = new MenuItem();
                        groupItem.IsCheckable = true;
                        // Tag carries the setting that MenuItem_Checked reads for the group name.
                        groupItem.Tag = setting;
                        groupItem.DataContext = setting;
                        groupItem.Checked += MenuItem_Checked;
                        groupItem.Unchecked += MenuItem_Unchecked;

                        mnuGroups.Items.Add(groupItem);
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every checkable item except the one passed in; passing null unchecks them all.
        /// </summary>
        private void ResetIsCheckedProperty(MenuItem mnuCheckedItem)
        {
            foreach (MenuItem item in mnuGroups.Items)
            {
                if (item.IsCheckable && item != (mnuCheckedItem))
                    item.IsChecked = false;
            }
        }

        private void SetScrollViewerOfListBox()
        {
            IEnumerable<System.Windows.Controls.ScrollViewer> scrollViewers;

            scrollViewers = FindVisualChildren<System.Windows.Controls.ScrollViewer>(this.lbPostLists);

            if (scrollViewers != null)
                _ListBoxScroller = scrollViewers.FirstOrDefault();
        }

        /// <summary>
        /// Depth-first and lazy; it does not look inside a child that already matches T, so matches
        /// nested within a match are not returned.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                else
                {
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void UpdatePosts(object post)
        {
            if (post != null)
            {
                bePostObj = post as BEPost;

                // Stored posts always get their text updated, even when it is empty; new posts are
                // added only when they have text, so blank ones are not stored.
                if (bePostObj.Post_Id > 0)
                {
                    Post_IT_Access.Instance.UpdatePostTextById(bePostObj.Post_Id, bePostObj.Post_Text);
                }
                else if (bePostObj.Post_Id == 0 && !String.IsNullOrEmpty(bePostObj.Post_Text))
                {
                    Post_IT_Access.Instance.AddPost(bePostObj);
                }
            }
        }

        #endregion Utilities

    }

}
