using System;
using Caldevan.Logic;

namespace Caldevan.Services
{
    /// <summary>
    /// Asks for the address of a stream. The handler gets the media and the address, or null
    /// when the account may not watch it or the request fails, on the dispatcher.
    /// </summary>
    public class StreamingProvider
    {
        private readonly CaldevanServiceEnvironment environment;
        private readonly ICaldevanSession session;

        public StreamingProvider(CaldevanServiceEnvironment environment, ICaldevanSession session)
        {
            this.environment = environment;
            this.session = session;
        }

        public void GetLiveTVStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.GetStream(media, mediaStream, "LiveTV", handler);
        }

        public void GetLiveEventStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.GetStream(media, mediaStream, "LiveEvent", handler);
        }

        public void GetClipStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.GetStream(media, mediaStream, "Clip", handler);
        }

        /// <summary>
        /// kind is "Movie" or "Trailer".
        /// </summary>
        public void GetMovieStream(MediaInfo media, string kind, Action<MediaInfo, Uri> handler)
        {
            this.GetStream(media, null, kind, handler);
        }

        private void GetStream(MediaInfo media, MediaStreamInfo mediaStream, string kind, Action<MediaInfo, Uri> handler)
        {
            var query = ServiceClient.Query("token", this.session.Token.ToString(), "media", media.Identifier, "stream", mediaStream != null ? mediaStream.Identifier : null, "kind", kind);
            ServiceClient.GetAsync(this.environment, "streaming/uri?" + query, (element, error) =>
            {
                var uri = error == null ? new Uri((string)element.Attribute("uri")) : null;
                CaldevanCore.Dispatcher.BeginInvoke(handler, media, uri);
            });
        }
    }
}
