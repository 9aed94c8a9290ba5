/*
 * Summary view model configured from an uploading process result DTO.
 */
namespace FirmwareManager.FirmwareLoader
{
    public interface ISummaryViewModel
    {
        void Configure(UploadingProcessResultDTO resultDTO);
    }
}
