/*
 * Checks for an update and, when one exists, asks the user, then downloads and installs it through
 * the Updatum manager, with all dialog texts taken from application resources.
 * suppressAdditionalMessages hides the "no update" notice and the notice after an exception. It
 * does not hide the download prompt or the message shown when the download returns null.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services;

using System;
using System.Threading.Tasks;
using System.Windows;
using Contracts;
using Updatum;

public class UpdateService : IUpdateService
{
    private readonly UpdatumManager updateManager;

    public UpdateService(UpdatumManager updatum)
    {
        this.updateManager = updatum;
    }

    public async Task CheckForUpdatesAsync(bool suppressAdditionalMessages)
    {
        // TryFindResource returns null for a missing key instead of throwing.
        var captionResourceString = Application.Current.TryFindResource("LAUNCHER.CHECKFORUPDATES") as string;

        try
        {
            var updateHasFound = await this.updateManager.CheckForUpdatesAsync();

            if (!updateHasFound)
            {
                if (!suppressAdditionalMessages)
                {
                    var text = Application.Current.TryFindResource("PATCHGET.NOPATCHESAVAILABLE") as string;

                    MessageBox.Show(text, captionResourceString, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return;
            }

            var downloadPrompt = Application.Current.TryFindResource("PATCHGET.PATCHESAVAILABLE") as string;

            var result = MessageBox.Show(downloadPrompt, captionResourceString, MessageBoxButton.YesNo, MessageBoxImage.Information);

            // Any answer other than Yes ends the check without downloading.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            var downloadedAsset = await this.updateManager.DownloadUpdateAsync();

            // A null asset counts as a failed download and is always reported.
            if (downloadedAsset == null)
            {
                var text = Application.Current.TryFindResource("LAUNCHER.PATCHDOWNLOADFAILED") as string;

                MessageBox.Show(text, captionResourceString, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            await this.updateManager.InstallUpdateAsync(downloadedAsset);
        }
        catch (Exception)
        {
            // Every exception from the check, download or install is caught here; with messages
            // suppressed, the failure stays silent.
            if (!suppressAdditionalMessages)
            {
                var text = Application.Current.TryFindResource("LAUNCHER.PATCHDOWNLOADFAILED") as string;
                MessageBox.Show(text, captionResourceString, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
