/*
 * View model for the FSO compatibility panel, set up with a shared view model identifier and a
 * drive container. It is then configured through one of three overloads, each of which picks an
 * icon plus title and description XPaths. The overloads differ in whether they also set a button
 * text and an acknowledgement.
 */
using FirmwareManager.FirmwareLoader.Models;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using System;

namespace FirmwareManager.FSO
{
    public interface IFsoCompatibilityInfoViewModel : IDisposable
    {
        bool IsVisible { get; set; }

        bool StartButtonEnabled { get; set; }

        void ClearConfiguration();

        /// <summary>
        /// Adds a button text XPath to the minimal overload.
        /// </summary>
        void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string uploadingButtonXPath,  string titleXPath);

        /// <summary>
        /// Adds the acknowledgement's visibility, its initial state and its text XPath.
        /// </summary>
        void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string uploadingButtonXPath,
            bool isAcknowledgementVisible, bool isAcknowledgeInitial, string acknowledgementTextXPath, string titleXPath);

        void Configure(StartUploadingIcon icon, string uploadingDescriptionXPath, string titleXPath);

        void Initialize(Guid sharedViewModelIdentifer, IUiDriveContainer driveContainer);
    }
}
