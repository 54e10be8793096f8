using System;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Paprika.Shared.Database;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Headless child fragment kept across view recreation that loads a screen's data off the UI
	/// thread. Inputs set before the load are read by PerformLoad; a load asked for while one runs
	/// is done again afterwards, so the result follows the latest inputs.
	/// </summary>
	public class ViewModel : Fragment
	{
		public bool IsLoaded { get; private set; }
		public bool IsLoading { get; private set; }

		bool loadAgain, destroyed;
		Action completion;

		public ViewModel()
		{
			RetainInstance = true;
		}

		/// <summary>
		/// Runs PerformLoad in the background, then on the main thread subscribes to live updates and
		/// calls completion.
		/// </summary>
		public void Load(Action completion)
		{
			this.completion = completion;
			if (IsLoading)
			{
				loadAgain = true;
				return;
			}

			IsLoading = true;
			Unsubscribe();
			Task.Run(PerformLoad).ContinueWith(task => Dispatcher.Main(() =>
			{
				IsLoading = false;
				if (destroyed)
					return;

				if (loadAgain)
				{
					loadAgain = false;
					Load(this.completion);
					return;
				}

				if (task.IsFaulted)
				{
					Log.Error("Loading failed", task.Exception.GetBaseException());
					return;
				}

				IsLoaded = true;
				Subscribe();
				this.completion?.Invoke();
			}));
		}

		protected virtual void PerformLoad()
		{
		}

		/// <summary>
		/// Starts live updates of the loaded data.
		/// </summary>
		public virtual void Subscribe()
		{
		}

		public virtual void Unsubscribe()
		{
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			destroyed = true;
			Unsubscribe();
		}
	}

	/// <summary>
	/// View model whose PerformLoad fills Collection; the collection follows EntityUpdated messages
	/// while subscribed.
	/// </summary>
	public class FetchedViewModel<T> : ViewModel where T : Entity
	{
		public FetchedCollection<T> Collection { get; set; }

		public override void Subscribe()
		{
			Collection?.Subscribe();
		}

		public override void Unsubscribe()
		{
			Collection?.Unsubscribe();
		}
	}
}
