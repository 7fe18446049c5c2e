/*
 * A task whose work step does nothing: the constructor only hands its CfgTask to HNTask.
 */
using System.Collections.Specialized;

using log4net;

using DalleMex.Conversion;
using DalleMex.Conversion.Pdf.Prozessor;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using System.Reflection;

namespace DalleMex.Conversion.Pdf {
    public class DummyTask : HNTask {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DummyTask(CfgTask cfgTask) : base(cfgTask) { }

        /// <summary>
        /// Returns at once, leaving the request, queue info and properties untouched and writing no
        /// output.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) { }
    }
}
