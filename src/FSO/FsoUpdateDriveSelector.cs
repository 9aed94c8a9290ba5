/*
 * Picks the drive an FSO update should run on from the list the caller passes. A null or empty
 * list shows a translated warning and returns null, and a list of one returns that drive without
 * asking. A longer list opens a selection dialog over the main window and returns the drive the
 * user picked, or null when the dialog gives back no item. Dispose holds no resources and does
 * nothing.
 */
using Core.Lib.Interface;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.Utils;
using Core.UserControls.SelectItemWindowServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManager.FSO
{
    /// <summary>
    /// Takes the only connected drive, or lets the user choose one when there are several.
    /// </summary>
    internal class FsoUpdateDriveSelector : IFsoUpdateDriveSelector
    {
        private const string captionXPath = "/Core/Common/SelectDrive";
        private const string fsoFirmwareUpdateHeaderXPath = "/FirmwareManager/FSO/FsoFirmwareUpdateHeader";
        private const string noDrivesConnectedXPath = "/FirmwareManager/FSO/NoDrivesConnected";

        private readonly ILocalizationProvider localizationProvider;
        private readonly IMessageWindowService messageWindowService;
        private readonly ISelectItemWindowService selectItemWindowService;

        public FsoUpdateDriveSelector(
            ISelectItemWindowService selectItemWindowService,
            IMessageWindowService messageWindowService,
            ILocalizationProvider localizationProvider)
        {
            this.selectItemWindowService = selectItemWindowService;
            this.messageWindowService = messageWindowService;
            this.localizationProvider = localizationProvider;
        }

        public void Dispose()
        {
        }

        public IUiDrive SelectDrive(List<IUiDrive> drives)
        {
            // Null and empty lists take the same path, so callers must handle a null result both
            // here and when the dialog gives back nothing.
            if (drives == null || drives.Count == 0)
            {
                messageWindowService.ShowDialog(DialogType.Warning, new DialogConfiguration(
                    localizationProvider.GetTranslation(noDrivesConnectedXPath),
                    localizationProvider.GetTranslation(fsoFirmwareUpdateHeaderXPath),
                    new Guid("5E0C2F8B-3C1D-4B6E-9A57-2D8F4C1B7A93")));
                return null;
            }

            // With exactly one drive no dialog is shown, so the user is never asked to confirm the
            // only choice.
            if (drives.Count == 1)
            {
                return drives[0];
            }

            // Each option shows the drive's Name and carries the drive itself as its value, so the
            // chosen item's Value can be cast straight back to IUiDrive. If the dialog returns
            // null, the result is null.
            var drivesOptions = drives.Select(x => new SelectableItem(x.Name, x)).ToList();
            return selectItemWindowService.ShowDialog(drivesOptions, captionXPath, Helpers.MainWindow)?.Value as IUiDrive;
        }
    }
}
