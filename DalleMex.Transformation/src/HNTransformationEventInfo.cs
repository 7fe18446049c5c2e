/*
 * Event arguments for transformation updates, carrying the HNRequest they concern as a read-only
 * field that is set once when the event is constructed.
 */
using System;

using DalleMex.Common.Transformation;

namespace DalleMex.Transformation
{
    // ***********************************************************************
    // The event used when informing server/client of transformation updates
    // ***********************************************************************
    public class HNTransformationEventInfo : System.EventArgs
    {
        public readonly HNRequest Request;

        public HNTransformationEventInfo(HNRequest request)
        {
            this.Request = request;
        }
    }

}
