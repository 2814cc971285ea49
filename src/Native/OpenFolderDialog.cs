/*
 * Turns the file-open dialog into a folder picker by adding PickFolders to the base options and
 * refusing filters.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Launcher.Native
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class OpenFolderDialog : OpenFileDialog
    {
        public override string Filter
        {
            get => null;
            // Any assignment throws, so callers must not set a filter.
            set => throw new InvalidOperationException("OpenFolderDialog에는 필터 설정을 할 수 없음");
        }
        
        protected override NativeInterop.FileOpenDialogOptions GetOptions()
            => base.GetOptions() | NativeInterop.FileOpenDialogOptions.PickFolders;
    }
}
