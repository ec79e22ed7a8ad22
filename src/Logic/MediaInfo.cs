/*
 * Item model of the guide. MediaInfo holds identifier, title, image and highlight flag, and it
 * raises PropertyChanged through Set only when a value actually changes. ProgramInfo adds channel,
 * start, end and participants, and ChannelInfo adds streams; both use the same Set, so an item
 * refreshed in place notifies only for what differs. Stream, participant and category are plain
 * holders with no notification, and MediaCompletedEventArgs carries the item of a purchase
 * completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Caldevan.Logic
{
    public delegate void MediaCompletedEventHandler(object sender, MediaCompletedEventArgs e);

    public class MediaCompletedEventArgs : AsyncCompletedEventArgs
    {
        public MediaCompletedEventArgs(MediaInfo media, Exception error, object userState)
            : base(error, false, userState)
        {
            this.Media = media;
        }

        public MediaInfo Media { get; private set; }
    }

    /// <summary>
    /// A channel, programme, clip, movie or radio station. Changes are announced, so an item
    /// updated in place shows its new values.
    /// </summary>
    public class MediaInfo : INotifyPropertyChanged
    {
        private string identifier;
        private string title;
        private Uri imageUri;
        private bool isHighlight;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Identifier
        {
            get { return this.identifier; }
            set { this.Set(ref this.identifier, value, "Identifier"); }
        }

        public string Title
        {
            get { return this.title; }
            set { this.Set(ref this.title, value, "Title"); }
        }

        public Uri ImageUri
        {
            get { return this.imageUri; }
            set { this.Set(ref this.imageUri, value, "ImageUri"); }
        }

        public bool IsHighlight
        {
            get { return this.isHighlight; }
            set { this.Set(ref this.isHighlight, value, "IsHighlight"); }
        }

        /// <summary>
        /// object.Equals handles nulls and compares value types by value, so setting Title to
        /// "News" twice raises one notification. Lists compare by reference: assigning a new list
        /// with the same content notifies, but changing a list in place does not.
        /// </summary>
        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (object.Equals(field, value))
            {
                return;
            }

            field = value;
            // With no subscribers, the value is only stored.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class ProgramInfo : MediaInfo
    {
        private string channelIdentifier;
        private DateTime start;
        private DateTime end;
        /// <summary>
        /// Starts as an empty list, never null unless set so.
        /// </summary>
        private IList<MediaParticipantInfo> participants = new List<MediaParticipantInfo>();

        public string ChannelIdentifier
        {
            get { return this.channelIdentifier; }
            set { this.Set(ref this.channelIdentifier, value, "ChannelIdentifier"); }
        }

        public DateTime Start
        {
            get { return this.start; }
            set { this.Set(ref this.start, value, "Start"); }
        }

        public DateTime End
        {
            get { return this.end; }
            set { this.Set(ref this.end, value, "End"); }
        }

        public IList<MediaParticipantInfo> Participants
        {
            get { return this.participants; }
            set { this.Set(ref this.participants, value, "Participants"); }
        }
    }

    public class ChannelInfo : MediaInfo
    {
        private IList<MediaStreamInfo> streams = new List<MediaStreamInfo>();

        public IList<MediaStreamInfo> Streams
        {
            get { return this.streams; }
            set { this.Set(ref this.streams, value, "Streams"); }
        }
    }

    /// <summary>
    /// Plain holder; changes to its properties are not announced.
    /// </summary>
    public class MediaStreamInfo
    {
        public string Identifier { get; set; }
        public string Title { get; set; }
    }

    public class MediaParticipantInfo
    {
        public string Name { get; set; }
        public Uri ImageUri { get; set; }
    }

    public class MediaCategoryInfo
    {
        public MediaCategoryInfo()
        {
            this.Items = new List<MediaInfo>();
        }

        public string Identifier { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The setter is private, but the list itself is mutable; the guide reader fills it after
        /// construction.
        /// </summary>
        public IList<MediaInfo> Items { get; private set; }
    }
}
