/*
 * Shows a video in a rectangle filled with a DrawingBrush of a VideoDrawing bound to a
 * MediaPlayer. Serializing keeps only the player's source Uri and the rectangle; restoring opens a
 * new player on that source. Copies made by BeginMove share the same player.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.Serialization;

namespace Annotator
{
    [Serializable()]
    class VideoElement : CommonRectangleShape, ISerializable
    {
        MediaPlayer _player;

        public MediaPlayer Player { get { return _player; } }

        public VideoElement(MediaPlayer player, Rect viewport)
            : base(null, null, viewport)
        {
            _player = player;
            // The brush's default Fill stretch scales this 10 by 10 drawing to the rectangle.
            _fill = new DrawingBrush(new VideoDrawing() { Player = player, Rect = new Rect(0, 0, 10, 10) });
        }
        protected VideoElement(SerializationInfo info, StreamingContext context)
            : this(RestorePlayer((Uri)info.GetValue("source", typeof(Uri))), (Rect)info.GetValue("viewport", typeof(Rect))) {
                }
        VideoElement(MediaPlayer player)
            : base(null, null)
        {
            _player = player;
            _fill = new DrawingBrush(new VideoDrawing() { Player = player, Rect = new Rect(0, 0, 10, 10) });
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("source", _player.Source);
            info.AddValue("viewport", _geometry.Rect);
        }

        public override IDrawingElement BeginMove()
        {
            var geom = _geometry.Clone();
            // Passing the same player means the original and the copy show the same playback.
            return new VideoElement(_player) { _geometry = geom };
        }

        static MediaPlayer RestorePlayer(Uri source)
        {
            MediaPlayer player = new MediaPlayer();
            // Open starts loading the source, and the player is returned without waiting for it.
            player.Open(source);
            return player;
        }
    }
}
