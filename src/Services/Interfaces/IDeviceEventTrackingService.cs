/*
 * Declares device event tracking: a settable DeviceEventTrackModel, initialisation from a
 * MailDraft, asynchronous registration of a device id for a user id, and an asynchronous
 * TrackDeviceEvent call.
 */
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IDeviceEventTrackingService
    {
        DeviceEventTrackModel DeviceEventTrackModel { get; set; }
        void Initialize(MailDraft mailDraft);
        Task RegisterDeviceId(string userId);
        Task TrackDeviceEvent();
    }
}
