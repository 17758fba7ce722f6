/*
 * Camera setting whose changes go to SetQualityProperty, tagged with the VideoProcAmpProperty
 * given at construction.
 */
using VideoCapture;

namespace DotCamViewer
{
  public class CameraQuality : CameraProperty
  {
    private VideoProcAmpProperty _property;

    public CameraQuality(VideoCamera camera, VideoProcAmpProperty prop, VideoPropertyValue value, string name)
      : base(camera, value, name)
    {
      this._property = prop;
    }

    protected override void UpdateProperty(VideoCamera camera, VideoPropertyValue propValue)
    {
      camera.SetQualityProperty(this._property, propValue);
    }
  }
}
