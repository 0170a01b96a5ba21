/*
 * Runs startup on an AsyncTask background thread: the bundled settings asset is copied into
 * private storage, the shell is started with platform services, and the push registration is
 * checked. The completed callback is invoked directly, on whichever thread runs the check: the
 * background thread, or the thread that raises StateChanged. Callers must therefore move any UI
 * work onto the UI thread themselves. A lock plus the initializationProcessed flag keep the
 * callback to at most one call.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using SydaRa.Talratro.Client.Android.Analytics;
using SydaRa.Talratro.Client.Android.Configuration;
using SydaRa.Talratro.Client.Core;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging.Interfaces;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Java.IO;
using CommonServiceLocator;
using PushSharp.Client;
using TinyIoC;
using File = Java.IO.File;

namespace SydaRa.Talratro.Client.Android
{
	/// <summary>
	/// Background startup: copies the settings file, starts the shell and registers for push, then
	/// calls completed once the operation manager reports it is initialized, or at once when the
	/// start failed before the manager was found.
	/// </summary>
	internal class InitCoreTask : AsyncTask<bool, string, bool>
	{
		private readonly Action completed;
		private readonly Context context;
		/// <summary>
		/// This flag is set when completed has run. Together with the lock, it stops a StateChanged
		/// raised during the direct check from calling completed a second time.
		/// </summary>
		private bool initializationProcessed;
		private IOperationManager manager;
		private readonly object syncObject = new object();

		public InitCoreTask(Context context, Action completed)
		{
			this.context = context;
			this.completed = completed;
		}

		/// <summary>
		/// The result is always true. Failures are only logged inside InitializeCore and are not
		/// reported through this value.
		/// </summary>
		protected override bool RunInBackground(params bool[] parameters)
		{
			InitializeCore();
			return true;
		}

		private void CheckState()
		{
			lock (syncObject)
			{
				if (!initializationProcessed && manager.Initialized)
				{
					initializationProcessed = true;
					// Once completed has run, unsubscribing means later state changes no longer
					// reach this task.
					manager.StateChanged -= ManagerStateChanged;
					completed();
				}
			}
		}

		private void InitializeCore()
		{
			try
			{
				File localSetting = context.GetFileStreamPath("Application.config");

				// settingFileInfo points at the private copy that is written below. It is handed
				// to the configuration when the shell starts.
				var settingFileInfo = new FileInfo(localSetting.AbsolutePath);

				string content;
				using (var assets = context.Assets.Open("Application.config"))
				{
					using (var contentReader = new StreamReader(assets))
					{
						content = contentReader.ReadToEnd();
						contentReader.Close();
					}

					assets.Close();
				}

				// FileCreationMode.Private replaces any earlier copy, so every start overwrites
				// the private settings with the bundled asset.
				using (var writer = new StreamWriter(context.OpenFileOutput("Application.config", FileCreationMode.Private)))
				{
					writer.Write(content);
					writer.Close();
				}

				// The tracker is built before the shell so the splash screen can be tracked, and
				// the same instance is then registered for later lookups.
				var analyticsTracker = new GoogleAnalyticsTracker(context);
				analyticsTracker.TrackScreen("SplashScreen");

				Shell.Start(
					container =>
					{
						container.Register<IConfiguration>(new CoreConfiguration(context, settingFileInfo));
						container.Register<ILocalPreferences>(new AndroidLocalPreferences(context));
						// The rate service receives its own preferences instance, separate from
						// the one registered for ILocalPreferences.
						container.Register<IRateService>(new AndroidRateService(new AndroidLocalPreferences(context), analyticsTracker));
						container.Register<IAnalyticsTracker>(analyticsTracker);
						container.Register<ILoggingService, AnalyticsLoggingService>().AsSingleton();
					});

				// Subscribing before the direct CheckState covers a manager that is already
				// initialized, which would raise no later event.
				manager = ServiceLocator.Current.GetInstance<IOperationManager>();
				manager.StateChanged += ManagerStateChanged;
				CheckState();

				PushClient.CheckDevice(context);
				PushClient.CheckManifest(context);

				// An unregistered device registers with the sender IDs. An already registered
				// device passes its existing registration ID to the push manager's URL check.
				if (!PushClient.IsRegistered(context))
				{
					PushClient.Register(context, PushHandlerBroadcastReceiver.SenderIds);
				}
				else
				{
					ServiceLocator.Current.GetInstance<IPushNotificationManager>()
						.CheckUrl(PushClient.GetRegistrationId(context));
				}
			}
			catch (Exception ex)
			{
				Log.Error(
					"TALRATRO",
					ex.Message,
					ex);

				// A start that failed before the manager was found never gets its state change, so
				// completed runs here and the splash screen does not wait forever.
				if (manager == null)
				{
					completed();
				}
			}
		}

		private void ManagerStateChanged(object sender, EventArgs e)
		{
			CheckState();
		}
	}
}
