/*
 * Camera setting whose changes go to SetCameraControlProperty, tagged with the
 * CameraControlProperty given at construction.
 */
using VideoCapture;

namespace DotCamViewer
{
  public class CameraControl : CameraProperty
  {
    private CameraControlProperty _property;

    public CameraControl(VideoCamera camera, CameraControlProperty prop, VideoPropertyValue value, string name)
      : base(camera, value, name)
    {
      this._property = prop;
    }

    protected override void UpdateProperty(VideoCamera camera, VideoPropertyValue propValue)
    {
      camera.SetCameraControlProperty(this._property, propValue);
    }
  }
}
