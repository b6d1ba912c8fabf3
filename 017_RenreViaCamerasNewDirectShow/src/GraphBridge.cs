/*
 * Connects a preview graph to a separate capture graph through a GMFBridge controller. The
 * constructor creates the controller, adds one stream with muxed inputs and inserts the sink
 * filter into the given graph. InsertSourceIntoCaptureGraph then adds the matching source filter
 * to the capture graph, and BridgeGraphs connects the two. Pause and Resume disconnect and
 * reconnect that same pair while keeping CaptureSource. UnbridgeGraphs disconnects and releases
 * the source, and Dispose also releases the controller and sink.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using GMFBridgeLib;
using RenreVia.Base;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// Bridges two DirectShow graphs with using GMFBridgeLib over a DirectShow filter
    /// </summary>
    class GraphBridge : IDisposable
    {
        private GMFBridgeController _bridge;
        private bool _isBridged = false;
        public bool Paused { get; set; } = false;

        public GraphBridge(IGraphBuilder graphBuilder)
        {
            // The instance is created inside an activation context built from
            // GMFBridge.dll.manifest, so the COM class is resolved through that manifest.
            using (new RenreVia.Base.ActivationContext("GMFBridge.dll.manifest"))
            {
                _bridge = (GMFBridgeController)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("08E3287F-3A5C-47E9-8179-A9E9221A5CDE")));
            }
            // The stream is added before the sink filter is inserted into the graph.
            _bridge.AddStream(
             1,
             eFormatType.eMuxInputs,
             1);
            PreviewSink = _bridge.InsertSinkFilter(graphBuilder) as IBaseFilter;
            if (PreviewSink == null)
            {
                throw new InvalidOperationException("Failed to Insert the PreviewSink filter into the graph bridge.");
            }
        }

        public IBaseFilter PreviewSink { get; private set; }
        public IBaseFilter CaptureSource { get; private set; }


        public void Dispose()
        {
            // Dispose unbridges first, so a connected CaptureSource is released before the
            // controller and sink.
            if (_isBridged)
                UnbridgeGraphs();
            Marshal.ReleaseComObject(_bridge);
            _bridge = null;
            Marshal.ReleaseComObject(PreviewSink);
            PreviewSink = null;

        }

        public void InsertSourceIntoCaptureGraph(IGraphBuilder captureGraph)
        {
            // The source is created against PreviewSink, so the constructor must have run first.
            CaptureSource = _bridge.InsertSourceFilter(PreviewSink, captureGraph) as IBaseFilter;
            if (CaptureSource == null)
            {
                throw new InvalidOperationException("Failed to Insert the CaptureSource filter into the graph bridge.");
            }

        }

        public void BridgeGraphs()
        {
            _bridge.BridgeGraphs(PreviewSink, CaptureSource);
            _isBridged = true;
        }

        public void Pause()
        {
            // The graphs are disconnected, but _isBridged and CaptureSource are left untouched.
            // Resume can therefore reconnect the same filters, and Dispose still unbridges.
            _bridge.BridgeGraphs(null, null);
            Paused = true;
        }

        public void UnbridgeGraphs()
        {
            _bridge.BridgeGraphs(null, null);
            _isBridged = false;
            // The source is released only if it was inserted. Clearing it means a later
            // BridgeGraphs needs a fresh InsertSourceIntoCaptureGraph.
            if (CaptureSource != null)
                Marshal.ReleaseComObject(CaptureSource);
            CaptureSource = null;
        }

        public void Resume()
        {
            _bridge.BridgeGraphs(PreviewSink, CaptureSource);
            Paused = false;
        }
    }
}
