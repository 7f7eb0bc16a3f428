/*
 * Marks a view model busy for the lifetime of a using block. Construction posts IsBusy = true to
 * the main thread, and Dispose posts IsBusy = false.
 */
using System;
using Xamarin.Forms;

namespace quaveTix.UI
{
    public class Busy : IDisposable
    {
        private readonly BaseViewModel _viewModel;
        private readonly object _sync = new object();

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            // The value is posted rather than set directly, so IsBusy may still be false when the
            // constructor returns.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    lock (_sync)
                    {
                        _viewModel.IsBusy = true;
                    }
                });
        }

        public void Dispose()
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    lock (_sync)
                    {
                        _viewModel.IsBusy = false;
                    }
                });
        }
    }
}
