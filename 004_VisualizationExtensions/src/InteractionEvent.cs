using System;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// What the user did, queued for the host, which reads it through GetNextEvent after the
    /// WM_VISUALISATION_EVENT message. Each constructor stands for one kind of event.
    /// </summary>
    [Guid("6C323B75-CEF1-45BF-B002-A6E9D1A811D9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class InteractionEvent : IInteractionEvent
    {
        private InteractionEvent(InteractionEventType eventType, VisualComponent targetComponent)
        {
            EventType = eventType;
            TargetComponent = targetComponent;
        }

        /// <summary>
        /// An event with no item or action, e.g. ArtistImagesAdded.
        /// </summary>
        public InteractionEvent(InteractionEventType eventType) : this(eventType, null)
        {
        }

        /// <summary>
        /// An item was clicked.
        /// </summary>
        public InteractionEvent(VisualComponent component) : this(InteractionEventType.VisualComponentClicked, component)
        {
        }

        /// <summary>
        /// A song was clicked on its album (cover or header) area or elsewhere.
        /// </summary>
        public InteractionEvent(VisualSong song, bool albumHit) : this(InteractionEventType.VisualComponentClicked, song)
        {
            AlbumHit = albumHit;
        }

        /// <summary>
        /// An item was right-clicked at a window position.
        /// </summary>
        public InteractionEvent(VisualComponent component, int posX, int posY, bool albumHit) : this(InteractionEventType.VisualComponentRightClicked, component)
        {
            PosX = posX;
            PosY = posY;
            AlbumHit = albumHit;
        }

        /// <summary>
        /// An item got a new rating.
        /// </summary>
        public InteractionEvent(VisualComponent component, int rating) : this(InteractionEventType.RatingChanged, component)
        {
            Rating = rating;
        }

        /// <summary>
        /// An item was dropped on a list at an index.
        /// </summary>
        public InteractionEvent(VisualComponent component, ContentSourceType dropComponentListType, int dropIndex) : this(InteractionEventType.DragDropCompleted, component)
        {
            DropComponentListType = dropComponentListType;
            DropIndex = dropIndex;
        }

        /// <summary>
        /// An action was executed. An int tag is the event's Tag, an image's (or a string) tag its
        /// TargetFileName.
        /// </summary>
        public InteractionEvent(object sender, PlayerAction action, object tagObject) : this(InteractionEventType.PlayerActionClicked, null)
        {
            Sender = sender;
            Action = action;
            TagObject = tagObject;
            if (tagObject is int)
                Tag = (int)tagObject;
            else if (tagObject is ImageContent)
                TargetFileName = ((ImageContent)tagObject).FileName;
            else if (tagObject is string)
                TargetFileName = (string)tagObject;
        }

        /// <summary>
        /// An action was right-clicked at a window position.
        /// </summary>
        public InteractionEvent(object sender, PlayerAction action, int posX, int posY) : this(InteractionEventType.PlayerActionRightClicked, null)
        {
            Sender = sender;
            Action = action;
            PosX = posX;
            PosY = posY;
        }

        public object Sender { get; }

        public object TagObject { get; }

        public InteractionEventType EventType { get; }

        public PlayerAction Action { get; }

        public VisualComponent TargetComponent { get; }

        public bool AlbumHit { get; }

        /// <summary>
        /// The list the target item belongs to.
        /// </summary>
        public ContentSourceType ComponentListType
        {
            get { return TargetComponent?.Owner != null ? TargetComponent.Owner.ComponentListType : ContentSourceType.None; }
        }

        public int PosX { get; }

        public int PosY { get; }

        public int Tag { get; }

        public int Rating { get; }

        public ContentSourceType DropComponentListType { get; }

        public int DropIndex { get; }

        public string TargetFileName { get; }
    }
}
