using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyroTec.Common
{
    /// <summary>
    /// Lists the words the spelling check did not know; a chosen suggestion replaces a word
    /// through ReplaceWord(word, suggestion).
    /// </summary>
    public partial class SpellCheck : Window
    {
        public Action<string, string> ReplaceWord;

        /// <summary>
        /// When the owner has marked the words in its text, the words left unchanged at closing are
        /// handed back as they are (ReplaceWord(word, word)) so the owner writes them plain again.
        /// </summary>
        public bool needRecover = true;

        private ObservableCollection<ReadingPanelSpellCheck> words;

        public SpellCheck(List<ReadingPanelSpellCheck> badWords)
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            words = new ObservableCollection<ReadingPanelSpellCheck>(badWords);
            lstWords.ItemsSource = words;
            if (words.Count > 0)
                lstWords.SelectedIndex = 0;
        }

        private void lstWords_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReadingPanelSpellCheck item = lstWords.SelectedItem as ReadingPanelSpellCheck;
            lstSuggestions.ItemsSource = item == null ? null : item.suggestWords;
            if (item != null && item.suggestWords.Count > 0)
                lstSuggestions.SelectedIndex = 0;
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            ReadingPanelSpellCheck item = lstWords.SelectedItem as ReadingPanelSpellCheck;
            string suggestion = lstSuggestions.SelectedItem as string;
            if (item == null || suggestion == null)
                return;
            if (ReplaceWord != null)
                ReplaceWord(item.word, suggestion);
            RemoveWord(item);
        }

        private void lstSuggestions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnChange_Click(sender, e);
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            ReadingPanelSpellCheck item = lstWords.SelectedItem as ReadingPanelSpellCheck;
            if (item == null)
                return;
            if (needRecover && ReplaceWord != null)
                ReplaceWord(item.word, item.word);
            RemoveWord(item);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SpellCheck_Closed(object sender, EventArgs e)
        {
            if (!needRecover || ReplaceWord == null)
                return;
            foreach (ReadingPanelSpellCheck item in words)
                ReplaceWord(item.word, item.word);
        }

        // The last word handled closes the window.
        private void RemoveWord(ReadingPanelSpellCheck item)
        {
            words.Remove(item);
            if (words.Count == 0)
                Close();
            else
                lstWords.SelectedIndex = 0;
        }
    }
}
