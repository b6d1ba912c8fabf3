using DirectShowLib;
using RenreVia.Base.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// Represents an instance of the DirectShow CaptureGraphBuilder, and much of the associated native interface logic
    /// Based on concepts expressed in AForge.Net which is also articulated with DirectShow +.NET
    /// See also http://msdn.microsoft.com/en-us/library/windows/desktop/dd407292(v=vs.85).aspx
    /// </summary>
    public sealed class CaptureGraphBuilder : ComUtil, IDisposable, ISampleCaptureGraphBuilder
    {
        ICaptureGraphBuilder2 _captureGraphBuilder;

        DsROTEntry _rot;

        public CaptureGraphBuilder(ICaptureGraphBuilder2 iCaptureGraphBuilder2, IGraphBuilder graphBuilder)
        {
            _captureGraphBuilder = iCaptureGraphBuilder2;
            Graph = graphBuilder;
            // The graph is attached to the builder straight away; any failure HRESULT is thrown
            // and the object is not constructed.
            DsError.ThrowExceptionForHR(_captureGraphBuilder.SetFiltergraph(graphBuilder));
        }

        /// <summary>
        /// The current Source Filter
        /// </summary>
        public IBaseFilter Source
        {
            get;
            private set;
        }

        /// <summary>
        /// The Filter Graph
        /// </summary>
        public IGraphBuilder Graph { get; private set; }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_rot")]
        public void Dispose()
        {
            // The ROT entry is removed before the graph is released.
            _rot?.Dispose();
            _rot = null;

            if (_captureGraphBuilder != null)
            {
                // The COM references are released and the fields set to null, so a second Dispose
                // does nothing.
                if (Marshal.IsComObject(_captureGraphBuilder)) Marshal.ReleaseComObject(_captureGraphBuilder);
                _captureGraphBuilder = null;
            }
            if (Graph != null)
            {
                if (Marshal.IsComObject(Graph)) Marshal.ReleaseComObject(Graph);
                Graph = null;
            }
            if (Source != null)
            {
                if (Marshal.IsComObject(Source)) Marshal.ReleaseComObject(Source);
                Source = null;
            }
        }

        /// <summary>
        /// Finds the first pin of baseFilter that identifies itself as having the Video MediaType
        /// </summary>
        /// <param name="pFilter">The filter whose pins should be searched for a Video Pin</param>
        /// <returns>The first pin found to be Video, or null</returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IEnumPins.Reset")]
        public IPin FindVideoPin(IBaseFilter pFilter)
        {
            if (pFilter == null)
                return null;
            // A failed enumeration returns null rather than throwing, and FAILED logs the HRESULT.
            if (FAILED(pFilter.EnumPins(out IEnumPins pEnum)))
                return null;
            pEnum.Reset();
            // The first pin offering any Video media type is returned, whatever its direction or
            // category.
            return new PinEnumerator(pEnum).FirstOrDefault(pTempPin => HasMediaType(pTempPin, MediaType.Video));
        }

        /// <summary>
        /// Finds the first Video Preview or Capture pin on the baseFilter
        /// </summary>
        /// <param name="pFilter">The source filter</param>
        /// <param name="category">The requested pin category</param>
        /// <returns>The requested pin or null</returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IEnumPins.Reset")]
        public static IPin FindVideoPin(IBaseFilter pFilter, Guid category)
        {
            if (pFilter == null)
                return null;
            if (FAILED(pFilter.EnumPins(out IEnumPins pEnum)))
                return null;
            pEnum.Reset();
            // Both the Video media type and the given pin category must match.
            return new PinEnumerator(pEnum).FirstOrDefault(pTempPin => HasMediaType(pTempPin, MediaType.Video) && DsUtils.GetPinCategory(pTempPin) == category);
        }

        /// <summary>
        /// Finds the requested interface on the current source filter
        /// </summary>
        /// <param name="baseFilter">The source filter</param>
        /// <typeparam name="T">The interface type</typeparam>
        /// <returns>The requested type sought from the source filter</returns>
        public T FindInterface<T>(IBaseFilter baseFilter) where T : class
        {
            // The baseFilter argument is ignored and the lookup always uses Source.
            return FindInterface<T>();
        }

        internal void SetFiltergraph(IGraphBuilder graphBuilder)
        {
            Graph = graphBuilder;
            DsError.ThrowExceptionForHR(_captureGraphBuilder.SetFiltergraph(graphBuilder));
        }

        public void RenderStream(Guid pinCategory, IBaseFilter intermediate, IBaseFilter target, string intermediateFilterName="")
        {
            if (intermediate != null)
            {

                DsError.ThrowExceptionForHR(this.Graph.AddFilter(intermediate, intermediateFilterName));
            }

            // The first attempt renders Video only, the second allows any media type, and the last
            // connects pins by hand.
            bool ok = !FAILED(_captureGraphBuilder.RenderStream(pinCategory, MediaType.Video, this.Source, intermediate, target));
            if (!ok)
            {
                Logger.Warn("Failed to render MediaType.Video, retrying without specifying media type.");
                ok = !FAILED(_captureGraphBuilder.RenderStream(pinCategory, null, this.Source, intermediate, target));
            }
            if (!ok)
            {
                // Try to just manually connect the pins as a fallback method
                Logger.Warn("Still failing to render with no media type, falling back on manual graph building");

                if (target == null)
                {
                    // With no target given, a default video renderer is created for the manual
                    // connection.
                    target = new VideoRendererDefault() as IBaseFilter;
                }

                // Build the target into the graph
                DsError.ThrowExceptionForHR(this.Graph.AddFilter(target, "Video renderer"));

                // Add and connect the IBaseFilter into the source via a Video pin
                IPin capture = FindVideoPin(this.Source, PinCategory.Preview) ?? FindVideoPin(this.Source, PinCategory.Capture);

                IPin targetIn;

                if (intermediate != null)
                {
                    var intermediateIn = DsFindPin.ByDirection(intermediate, PinDirection.Input, 0);
                    DsError.ThrowExceptionForHR(this.Graph.Connect(capture, intermediateIn));
                    // With an intermediate filter, the target is fed from that filter's first
                    // output pin instead of the source pin.
                    capture = DsFindPin.ByDirection(intermediate, PinDirection.Output, 0);
                }

                targetIn = DsFindPin.ByDirection(target, PinDirection.Input, 0);
                DsError.ThrowExceptionForHR(
                    this.Graph.Connect(capture, targetIn)
                    );

            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.ICaptureGraphBuilder2.FindInterface(DirectShowLib.DsGuid,DirectShowLib.DsGuid,DirectShowLib.IBaseFilter,System.Guid,System.Object@)")]
        public T FindInterface<T>()
            where T : class
        {
            // The lookup is limited to the Capture category and Video type on Source; the HRESULT
            // is ignored, and a failed lookup returns null.
            _captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, this.Source, typeof(T).GUID, out var found);
            return found as T;
        }

        /// <summary>
        /// Sets the provided source filter as the Source, and adds it to the graph
        /// </summary>
        /// <param name="sourceFilter">the filter to use as the video source</param>
        public void SetSource(IBaseFilter sourceFilter)
        {
            if (sourceFilter == null)
            {
                throw new ArgumentNullException(nameof(sourceFilter));
            }
            Source = sourceFilter;
            DsError.ThrowExceptionForHR(this.Graph.AddFilter(Source, "Video Capture"));
        }

        public void RegisterInRot()
        {
            _rot = new DsROTEntry((IFilterGraph)this.Graph);
        }


        private static bool HasMediaType(IPin pPin, Guid targetMediaType)
        {
            if (pPin == null)
                return false;
            if (FAILED(pPin.EnumMediaTypes(out IEnumMediaTypes pEnum)))
                return false;
            // A failed Reset is treated as "no matching type".
            if (FAILED(pEnum.Reset()))
                return false;
            foreach (AMMediaType pmt in new MediaTypeEnumerator(pEnum))
            {
                if (pmt.majorType == targetMediaType)
                {
                    // Every media type enumerated is freed, the matching one included, so none is
                    // leaked on the early return.
                    DsUtils.FreeAMMediaType(pmt);
                    return true;
                }
                DsUtils.FreeAMMediaType(pmt);
            }
            return false;
        }

        public int FindInterface<T>(DsGuid pCategory, DsGuid pType, IBaseFilter pf, Guid riid, out T result)
            where T : class
        {
            int ret = _captureGraphBuilder.FindInterface(pCategory, pType, pf, riid, out var found);
            result = found as T;
            return ret;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.ICaptureGraphBuilder2.FindPin(System.Object,DirectShowLib.PinDirection,DirectShowLib.DsGuid,DirectShowLib.DsGuid,System.Boolean,System.Int32,DirectShowLib.IPin@)")]
        internal IPin FindPin(PinDirection pinDirection, Guid category, Guid mediaType)
        {
            _captureGraphBuilder.FindPin(Source, pinDirection, category, mediaType, false, 0, out var pin);
            return pin;
        }

        internal void RenderToFile(IBaseFilter source, string filename)
        {
            int hr = _captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, filename, out var pMux, out var pSink);
            DsError.ThrowExceptionForHR(hr);
            // it is better to do this allowing for mux and file sink, but we'll do it w/o that just to keep it simple
            hr = _captureGraphBuilder.RenderStream(null, null, source, null, pMux);
            DsError.ThrowExceptionForHR(hr);

            if (pMux != null)
                Marshal.ReleaseComObject(pMux);
            if (pSink != null)
                Marshal.ReleaseComObject(pSink);
        }

        internal void RunGraph()
        {
            DsError.ThrowExceptionForHR(((IMediaControl)Graph).Run());
        }

        public void StartAt(PinDirection pinDirection, Guid pinCategory, Guid mediaType, DsLong startAt)
        {
            // Generally this is done on the CrossBar
            if (FindPin(pinDirection, pinCategory, mediaType) is IAMStreamControl pControl)
            {
                DsError.ThrowExceptionForHR(pControl.StartAt(startAt, 0));
            }
        }

        internal void Stop()
        {
            var mediaControl = (IMediaControl)Graph;
            if (mediaControl != null)
            {
                DsError.ThrowExceptionForHR(mediaControl.Stop());
            }
        }

        internal void Pause()
        {
            var mc = (IMediaControl)Graph;
            // Any result other than S_OK, including a success code saying the change is still in
            // progress, makes the code wait for the state change to finish.
            if(mc.Pause() != 0)
            {
                int hr = 0;
                FilterState state;
                do
                {
                    hr = mc.GetState(100, out state);
                }while(hr == 0x40237);
                switch(hr) 
                {
                    case 0:
                    // This success code is accepted as paused, as it is in IsPaused.
                    case 0x40268: // Error code from the driver saying it's paused
                        break;
                    default:
                        DsError.ThrowExceptionForHR(hr);
                        break;
                }
            }
        }

        internal void Resume()
        {
            DsError.ThrowExceptionForHR(((IMediaControl)Graph).Run());
        }

        internal bool IsPaused()
        {
            var mc = (IMediaControl)Graph;
            int hr;
            FilterState state;
            do
            {
                hr = mc.GetState(100, out state);
            } while (hr == 0x40237);
            switch (hr) 
            {
                case 0:
                case 0x40268: // Error code from the driver saying it's paused
                    break;
                default:
                    DsError.ThrowExceptionForHR(hr);
                    break;
            }
            // The state is Paused only when the graph has finished its transition, or the driver
            // reports it as paused.
            return state == FilterState.Paused;
        }

        public void TearDown()
        {
            // The downstream filters are removed while Source stays in the graph; Dispose releases
            // it.
            RemoveDownstream(Source);
            _rot?.Dispose();
            _rot = null;
        }

        /// <summary>
        /// Starting with the source, walk downstream, disconnecting pins.
        /// Outputs pins are only disconnected if they are Render pins (Capture pins are skipped).
        /// This will release the the upstream filter output pins.
        /// 
        /// When a filter is released the IPin connections are also released.
        ///
        /// It is much easier to walk downstream from upstream than the converse. Since all
        /// the releasing is done on the way out of the recursion.
        ///
        /// BTW, Disconnecting pins and releasing pins, both release exactly one reference count.
        /// </summary>
        /// <param name="filter">The filter to remove</param>
        private void RemoveDownstream(IBaseFilter filter)
        {
            Logger.LogStart();
            if (filter == null) // This shouldn't be possible
            {
                Logger.LogEnd("pf is already null", LogLevel.Detailed);
                return;
            }

            // Find all of the pins on this filter
            int hr = filter.EnumPins(out var ppEnum);
            // The EnumPins result is not checked before Reset; the HRESULT is tested only inside
            // the loop.
            Logger.LogIfFailed(ppEnum.Reset(), "resetting pins");

            foreach (var pP in new PinEnumerator(ppEnum))
            {
                if (hr == 0 && pP != null)
                {
                    Logger.LogIfFailed(pP.ConnectedTo(out IPin pTo), "determining pin connection");

                    if (pTo != null)
                    {
                        hr = pTo.QueryPinInfo(out var dsPinInfo);
                        if (hr == 0)
                        {
                            if (dsPinInfo.dir == PinDirection.Input)
                            {
                                // The recursion runs before the disconnect, so the filters
                                // furthest downstream are removed first.
                                RemoveDownstream(dsPinInfo.filter);
                                Logger.LogIfFailed(Graph.Disconnect(pTo), "disconnecting pTo");
                                Logger.LogIfFailed(Graph.Disconnect(pP), "disconnecting pP");
                                Logger.LogIfFailed(Graph.RemoveFilter(dsPinInfo.filter), "removing filter");

                            }
                            DsUtils.FreePinInfo(dsPinInfo);
                        }
                    }
                }

                // The first failing HRESULT, from enumeration or QueryPinInfo, stops the walk over
                // the remaining pins of this filter.
                if (hr != 0)
                    break;

            }
            Logger.LogEnd(LogLevel.Detailed);
        }

        internal T1 FindInterface<T1>(DsGuid pCategory, DsGuid pType, IBaseFilter pf)
            where T1 : class
        {
            // Any non-zero HRESULT, success codes included, gives default (null) rather than a
            // partial result.
            return this.FindInterface<T1>(pCategory, pType, pf, typeof(T1).GUID, out T1 value) == 0 ? value : default(T1);
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IGraphBuilder.RemoveFilter(DirectShowLib.IBaseFilter)")]
        public void Remove(IBaseFilter sampleGrabber)
        {
            if (sampleGrabber == null)
            {
                return;
            }
            try
            {
                // The RemoveFilter HRESULT is ignored; only exceptions are logged, so removal
                // never throws to the caller.
                this.Graph.RemoveFilter(sampleGrabber);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to remove filter from graph");
            }
        }
    }
}
