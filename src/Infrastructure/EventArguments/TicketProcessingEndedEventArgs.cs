/*
 * Event arguments bundling a TicketTimer sender with an asset id, a ticket id and a materialised
 * path. The setters are private, so values assigned by the constructor cannot be changed from
 * outside.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments
{
    public class TicketProcessingEndedEventArgs : EventArgs
    {

        public TicketProcessingEndedEventArgs(TicketTimer sender, string assetId, string ticketId, string materialisedPath)
        {
            Sender = sender;
            AssetId = assetId;
            TicketId = ticketId;
            MaterialisedPath = materialisedPath;
        }

        public TicketTimer Sender
        {
            get;
            private set;
        }

        public string AssetId
        {
            get;
            private set;
        }

        public string TicketId
        {
            get;
            private set;
        }

        public string MaterialisedPath
        {
            get;
            private set;
        }
    }
}
