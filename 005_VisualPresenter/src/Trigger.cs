/*
 * Base for triggers, holding the values the UI can watch. Tick is the current second count,
 * Counter is the number of firings and State is the phase. Each value is stored through SetField
 * with its property name. Subclasses implement Start, which receives the action to fire, plus
 * Stop, Pause and Resume.
 */
using System;
using System.Windows;
using Common;

namespace VisualPresenter
{
	public abstract class Trigger : Common.ViewModelBase
	{
		int _tick;
		public int Tick
		{
			get { return _tick; }
			set { SetField(ref _tick, value, "Tick"); }
		}

		int _counter;
		public int Counter
		{
			get { return _counter; }
			set { SetField(ref _counter, value, "Counter"); }
		}

		TriggerState _state;
		public TriggerState State
		{
			get { return _state; }
			set { SetField(ref _state, value, "State"); }
		}

		public abstract void Start(Action onTriggered);
		public abstract void Stop();
		public abstract void Pause();
		public abstract void Resume();
	}
}
