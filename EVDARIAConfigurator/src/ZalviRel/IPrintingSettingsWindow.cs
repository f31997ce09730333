/*
 * Abstracts the settings window: modal display with a nullable result, component setup, and a
 * read-only data context.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using ZalviRel.Printing;
using ZalviRel.ViewModels;

namespace ZalviRel
{
    public interface IPrintingSettingsWindow
    {
        bool? ShowDialog();
        void InitializeComponent();
        Object DataContext { get; }
    }
}
