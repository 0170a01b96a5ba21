/*
 * Keeps the user's favourite flight and service ids in memory and in ILocalPreferences, loading
 * both lists once in the constructor. A service toggle is saved at once. A flight toggle first
 * asks the push-notification manager to subscribe or unsubscribe, and the new list is saved only
 * when that call reports success through its callback. The subscribing flag allows one pending
 * flight toggle at a time, and each saved change replaces the list reference and raises the
 * matching event on a background task.
 */
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	/// <summary>
	/// Класс для хранения информации об рейсах и уведомлениях
	/// </summary>
	public class FavoritesRepository: IFavoritesRepository
	{
		const string ServicesFavoriteKey = "ServicesFavoriteKey";

		const string TimetableFavoriteKey = "TimetableFavoriteKey";

		const int Subscribing_Y = 1;

		const int Subscribing_N = 0;


		readonly IPushNotificationManager manager;

		readonly ILocalPreferences preferences;

		List<string> flightFavorites;

		List<string> servicesFavorites;

		EventHandler flightFavEvent;

		EventHandler svcFavEvent;


		/// <summary>
		/// Serialises the read-toggle-save sequences, so two concurrent toggles cannot both read
		/// the same stored list and overwrite each other's change.
		/// </summary>
		readonly object syncObject = new object();

		/// <summary>
		/// SwitchFlight sets this to Subscribing_Y, and it goes back to Subscribing_N once the
		/// manager call fails to start or its callback finishes; while it is Y, further flight
		/// toggles are dropped.
		/// </summary>
		int subscribing;


		public FavoritesRepository(IPushNotificationManager manager, ILocalPreferences preferences)
		{
			this.manager = manager;
			this.preferences = preferences;

			this.flightFavorites = new List<string>();
			var storedFlightFavs = this.preferences.GetArray(TimetableFavoriteKey);
			if (storedFlightFavs != null)
			{
				foreach (var key in storedFlightFavs)
				{
					this.flightFavorites.Add(key);
				}
			}

			this.servicesFavorites = new List<string>();
			var storedServicesFavs = this.preferences.GetArray(ServicesFavoriteKey);
			if (storedServicesFavs != null)
			{
				foreach (var key in storedServicesFavs)
				{
					this.servicesFavorites.Add(key);
				}
			}

		}


		#region IFavoritesRepository

		public event EventHandler FlightsFavoritesUpdated
		{
			add
			{
				// This is a lock-free add that retries the combine until no other thread has
				// changed the delegate field between the read and the exchange.
				var original = this.flightFavEvent;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Combine(comparand, value);
					original = Interlocked.CompareExchange(ref this.flightFavEvent, newHandler, comparand);
				}
				while (original != comparand);
			}
			remove
			{
				var original = this.flightFavEvent;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Remove(comparand, value);
					original = Interlocked.CompareExchange(ref this.flightFavEvent, newHandler, comparand);
				}
				while (original != comparand);
			}
		}

		public event EventHandler ServicesFavoritesUpdated
		{
			add
			{
				var original = this.svcFavEvent;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Combine(comparand, value);
					original = Interlocked.CompareExchange(ref this.svcFavEvent, newHandler, comparand);
				}
				while (original != comparand);
			}
			remove
			{
				var original = this.svcFavEvent;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Remove(comparand, value);
					original = Interlocked.CompareExchange(ref this.svcFavEvent, newHandler, comparand);
				}
				while (original != comparand);
			}
		}

		public List<string> FlightFavorites
		{
			get
			{
				// This returns the live list. Switches assign a new list rather than changing this
				// one, so a reference held by a caller becomes a stale snapshot.
				return this.flightFavorites;
			}
		}

		public List<string> ServicesFavorites
		{
			get
			{
				return this.servicesFavorites;
			}
		}

		public bool IsFlightInFavorites(string id)
		{
			if (this.flightFavorites.IndexOf(id) > -1)
			{
				return true;
			}
			return false;
		}

		public bool IsServiceInFavorites(string id)
		{
			if (this.servicesFavorites.IndexOf(id) > -1)
			{
				return true;
			}
			return false;
		}

		public void SwitchFlight(string id, Action onSuccess, Action onError)
		{
			lock (this.syncObject)
			{
				// Only the caller that moves the flag from 0 to 1 proceeds; any other caller
				// returns without calling onSuccess or onError.
				if (Interlocked.CompareExchange(ref subscribing, Subscribing_Y, Subscribing_N) != Subscribing_N)
				{
					return;
				}

				var selectedListInner = new List<string>();
				// The toggle starts from the stored list, not the in-memory one, and works on a
				// copy that becomes current only after success.
				var listInner = this.preferences.GetArray(TimetableFavoriteKey);
				if (listInner != null)
				{
					selectedListInner.AddRange(listInner);
				}

				var index = selectedListInner.IndexOf(id);
				if (index > -1)
				{
					selectedListInner.RemoveAt(index);
					ProccessFlightSwitch(id, selectedListInner, onSuccess, onError, this.manager.Unsubscribe);
				}
				else
				{
					selectedListInner.Add(id);
					ProccessFlightSwitch(id, selectedListInner, onSuccess, onError, this.manager.Subscribe);
				}
			}
		}

		public void SwitchService(string id)
		{
			lock (this.syncObject)
			{
				var selectedListInner = new List<string>();
				var listInner = this.preferences.GetArray(ServicesFavoriteKey);
				if (listInner != null)
				{
					selectedListInner.AddRange(listInner);
				}

				var index = selectedListInner.IndexOf(id);

				if (index > -1)
				{
					selectedListInner.RemoveAt(index);
				}
				else
				{
					selectedListInner.Add(id);
				}

				// Services need no server call, so the toggled list is saved and published at
				// once.
				this.preferences.SetArray(ServicesFavoriteKey, selectedListInner.ToArray());
				this.servicesFavorites = selectedListInner;
				BeginInvokeServicesUpdated();
			}
		}

		public void UpdateFlightFavorites(string[] model)
		{
			lock (syncObject)
			{
				// model must not be null; an empty array clears the stored list.
				this.preferences.SetArray(TimetableFavoriteKey, model);
				this.flightFavorites = model.ToList();
				BeginInvokeFlightsUpdated();
			}
		}

		#endregion


		void BeginInvokeFlightsUpdated()
		{
			// The delegate is copied once, so the null check and the call use the same handler
			// set. Handlers run on a task, so they may fire on another thread after the lock is
			// released.
			var handler = this.flightFavEvent;
			if (handler != null)
			{
				Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
			}
		}

		void BeginInvokeServicesUpdated()
		{
			var handler = this.svcFavEvent;
			if (handler != null)
			{
				Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
			}
		}

		void ProccessFlightSwitch(string id, List<string> selectedListInner, Action onSuccess, Action onError, Func<string, Action<string, Exception>, bool> func)
		{
			// A false return from func counts as an immediate failure. Otherwise the outcome
			// arrives in the callback, where a non-null exception means failure.
			var result = func(id, (s, e) =>
			{
				try
				{
					if (e != null)
					{
						onError();
					}
					else
					{
						// onSuccess runs before the list is saved; an exception from either is
						// logged, and onError is then called.
						onSuccess();
						lock (this.syncObject)
						{
							preferences.SetArray(TimetableFavoriteKey, selectedListInner.ToArray());
							this.flightFavorites = selectedListInner;
							BeginInvokeFlightsUpdated();
						}
					}
				}
				catch (Exception ex)
				{
					Shell.LoggingService.Error("Subscription error", ex);
					onError();
				}
				finally
				{
					// Clearing the flag in finally reopens SwitchFlight whichever branch ran.
					Interlocked.Exchange(ref subscribing, Subscribing_N);
				}
			});

			if (!result)
			{
				onError();
				Interlocked.Exchange(ref subscribing, Subscribing_N);
			}
		}

	}
}
