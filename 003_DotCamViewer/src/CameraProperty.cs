/*
 * Exposes one camera setting as a bindable view model. The range, step and auto flag are read from
 * a VideoPropertyValue. Each change to the value or the auto flag is sent through the abstract
 * UpdateProperty, which subclasses route to the matching camera call.
 */
using System.Windows.Input;
using Common;
using VideoCapture;

namespace DotCamViewer
{
  public abstract class CameraProperty : ViewModelBase
  {
    private VideoCamera _camera;
    private VideoPropertyValue _propValue;

    public string Name { get; }

    public int MinValue
    {
      get
      {
        return this._propValue.Minimum;
      }
    }

    public int MaxValue
    {
      get
      {
        return this._propValue.Maximum;
      }
    }

    public int Step
    {
      get
      {
        return this._propValue.Step;
      }
    }

    public bool IsAutoSupported
    {
      get
      {
        // Auto mode is offered only when the device reported an auto flag at all.
        return this._propValue.IsAuto.HasValue;
      }
    }

    public int CurrentValue
    {
      get
      {
        return this._propValue.Current;
      }
      set
      {
        // SetField returns false when the value is unchanged, so an unchanged value causes no
        // camera write.
        if (!this.SetField(ref this._propValue.Current, value, nameof (CurrentValue)))
          return;
        // Setting a manual value while auto is on turns auto off. The IsAuto setter then sends one
        // update that already carries the new Current.
        if (this.IsAuto)
          this.IsAuto = false;
        else
          this.UpdateProperty(this._camera, this._propValue);
      }
    }

    public bool IsAuto
    {
      get
      {
        return this._propValue.IsAuto.GetValueOrDefault(false);
      }
      set
      {
        // A missing flag counts as false, so assigning false to a setting without auto support
        // does nothing.
        if (this._propValue.IsAuto.GetValueOrDefault(false) == value)
          return;
        this._propValue.IsAuto = value;
        this.NotifyPropertyChanged(nameof (IsAuto));
        this.UpdateProperty(this._camera, this._propValue);
      }
    }

    public ICommand ResetCommand
    {
      get
      {
        return new RelayCommand(p =>
        {
          // Goes through CurrentValue, so a reset also leaves auto mode and sends the value to the
          // camera.
          this.CurrentValue = this._propValue.DefaultValue;
        });
      }
    }

    protected CameraProperty(VideoCamera camera, VideoPropertyValue value, string name)
    {
      this._camera = camera;
      this._propValue = value;
      this.Name = name;
    }

    protected abstract void UpdateProperty(VideoCamera camera, VideoPropertyValue propValue);
  }
}
