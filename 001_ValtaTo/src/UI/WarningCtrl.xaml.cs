/*
 * Control that shows a caption over a list of notifications, can swap its theme, and asks its host
 * to close it through OnCloseWarningsForm.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI
{
    /// <summary>
    /// Lists a data source's domain errors and warnings; Close raises OnCloseWarningsForm for the host window.
    /// </summary>
    public sealed partial class WarningCtrl : UserControl
    {
        public event EventHandler OnCloseWarningsForm;

        public WarningCtrl()
        {
            InitializeComponent();
        }

        public void SetTheme(Uri theme)
        {
            // SetTheme expects the XAML to declare at least one merged dictionary; that
            // dictionary's nested entries are replaced by the new theme alone.
            Resources.MergedDictionaries[0].MergedDictionaries.Clear();
            Resources.MergedDictionaries[0].MergedDictionaries.Add(new ResourceDictionary() { Source = theme });
        }

        public void ShowNotifications(List<Notification> notifications, string caption)
        {
            CaptionText.Text = caption;
            // The list is bound as given; later additions to it do not refresh the view.
            NotificationsList.ItemsSource = notifications;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCloseWarningsForm != null)
                OnCloseWarningsForm(this, null);
        }
    }
}
