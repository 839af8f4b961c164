using System;
using Installer.DataModels;
using Installer.Enums;

namespace Installer.Helpers
{
    /// <summary>
    /// Maps the percentage of one stage onto the single 0-100 scale the progress page shows.
    /// </summary>
    public static class ProgressHelper
    {
        // Install: Redistributables download, their extraction, Data download, its extraction.
        private static readonly int[] InstallStageEnds = { 10, 15, 75, 100 };

        // Update: local file hashes, then the download of the changed files.
        private static readonly int[] UpdateStageEnds = { 20, 100 };

        public static int GetTotalProgress(ExternalFileInfo file, int percents)
        {
            var stage = (file.Id == ExternalFilesEnum.Data ? 2 : 0) + (file.IsDownloaded ? 1 : 0);

            return Scale(InstallStageEnds, stage, percents);
        }

        public static int GetTotalUpdateProgress(UpdateStatesEnum state, int percents)
        {
            return Scale(UpdateStageEnds, state == UpdateStatesEnum.FilesDownloading ? 1 : 0, percents);
        }

        private static int Scale(int[] stageEnds, int stage, int percents)
        {
            var start = stage == 0 ? 0 : stageEnds[stage - 1];
            var clamped = Math.Max(0, Math.Min(100, percents));

            return start + (stageEnds[stage] - start) * clamped / 100;
        }
    }
}
