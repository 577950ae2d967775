/*
 * Wraps synchronous FileInfo delete, move and copy calls in Task.Run so callers can await them;
 * the copy overwrites an existing target file.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CalibrationUtilityTool.Services
{
    public static class FileExtensions
    {
        public static async Task DeleteAsync(this FileInfo fi) => await Task.Run(() => fi.Delete());

        public static async Task RenameAsync(this FileInfo fi, string newFileName) => await Task.Run(() => fi.MoveTo(newFileName));

        public static async Task CopyAsync(this FileInfo fi, string newFileName) => await Task.Run(() => fi.CopyTo(newFileName, true));
    }
}
