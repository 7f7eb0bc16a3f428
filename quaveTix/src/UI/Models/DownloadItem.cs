/*
 * Describes one download for a bound list. The work is held as delegates: either DownloadFunction
 * with no arguments, or DownloadFunctionWithParameters together with DownloadFunctionParameters.
 * Each returns a Task of SamResponse, and an OnComplete callback takes a bool. The class only
 * stores these delegates and never invokes them. Its display properties raise PropertyChanged on
 * every set, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using quaveTix.Manager.Api.Response;

namespace quaveTix.UI.Models
{
	public class DownloadItem : INotifyPropertyChanged
	{
		#region PropertyChanged stuff

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		public Func<Task<SamResponse>> DownloadFunction { get; set; }

		public Func<object[], Task<SamResponse>> DownloadFunctionWithParameters { get; set; }

		public object[] DownloadFunctionParameters { get; set; }

		public Action<bool> OnComplete { get; set; }

		private string description;
		public string Description
		{
			get => description;
			set
			{
				description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		private int seconds;
		public int Seconds
		{
			get => seconds;
			set
			{
				seconds = value;
				OnPropertyChanged(nameof(Seconds));
			}
		}

		private bool isComplete;
		public bool IsComplete
		{
			get => isComplete;
			set
			{
				isComplete = value;
				OnPropertyChanged(nameof(IsComplete));
			}
		}

		private bool isSuccess;
		public bool IsSuccess
		{
			get => isSuccess;
			set
			{
				isSuccess = value;
				OnPropertyChanged(nameof(IsSuccess));
			}
		}

		private double opacity;
		/// <summary>
		/// Constant 1.0 that raises no change notification, so a binding only ever reads the same
		/// value.
		/// </summary>
		public double Opacity => 1.0;

		private double translationY;

		public double TranslationY
		{
			get => translationY;
			set
			{
				translationY = value;
				OnPropertyChanged(nameof(TranslationY));
			}
		}
    }
}
