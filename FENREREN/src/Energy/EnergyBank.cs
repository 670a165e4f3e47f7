using FENREREN.Core;
using FENREREN.Core.GroupMonitorService;
using FENREREN.Core.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Util = FENREREN.Core.Utils.Util;
namespace FENREREN.Energy
{
	/// <summary>
	/// Energy bank. Contains user's energy information.
	/// </summary>
	[Serializable]
	public class EnergyBank : FENRERENSerializableData{
		/// <summary>
		/// Identifies the player whose balance is read and changed on the server in Credit, Debit
		/// and ValidateCurrentEnergy.
		/// </summary>
		private string ProfileId = string.Empty;
		/// <summary>
		/// Maps an energy name to its status, with at most one status per name. The deserializing
		/// constructor does not set this map, so it must come from the base class data.
		/// </summary>
		private Dictionary<string, EnergyStatus> EnergyStatusMap {get;set;}

		/// <summary>
		/// Initializes a new instance of the <see cref="FENREREN.Energy.EnergyBank"/> class.
		/// </summary>
		/// <param name="profileId">Profile identifier.</param>
		public EnergyBank(string profileId)
		{
			ProfileId    = profileId;
			EnergyStatusMap   = new Dictionary<string, EnergyStatus>();
			// Subscribing here means every bank that is built stays reachable from the monitor
			// service and reacts to each conversion, resume and quit message.
			GroupMonitorServiceHandler.Instance.Subscribe("CONVERT_CURRENCY_TO_ENERGY", ExternalEnergyUpdate);
			GroupMonitorServiceHandler.Instance.Subscribe("APP_RESUME", EnergyResume);
			GroupMonitorServiceHandler.Instance.Subscribe("AOO_QUIT", EnergyQuit);
		}
		internal EnergyBank(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The deserialized bank subscribes to the same three messages, so a restored bank
			// behaves like a new one.
			GroupMonitorServiceHandler.Instance.Subscribe("CONVERT_CURRENCY_TO_ENERGY", ExternalEnergyUpdate);
			GroupMonitorServiceHandler.Instance.Subscribe("APP_RESUME", EnergyResume);
			GroupMonitorServiceHandler.Instance.Subscribe("AOO_QUIT", EnergyQuit);
		}

		/// <summary>
		/// Return the info of energy bank
		/// </summary>
		public override string ToString()
		{
			return string.Format("ENERGYBANK:\n" +
			                     "EnergyStatusMap={0}",
			                     Util.Print(EnergyStatusMap));
		}

		private void EnergyResume(GMSMessage value)
		{
			foreach (EnergyStatus energyStatus in GetAllCached().Values)
			{
				energyStatus.UpdateTimeLeft();
			}
		}

		private void EnergyQuit(GMSMessage value)
		{
			foreach (EnergyStatus energyStatus in GetAllCached().Values)
			{
				energyStatus.UpdateOnQuit();
			}
		}

		private void ExternalEnergyUpdate(GMSMessage value)
		{
			// This expects the message to carry an InquiryReceipt under "energybank". If the entry
			// is missing or has a different type, receipt is null and the next line throws.
			InquiryReceipt receipt = value.Info["energybank"] as InquiryReceipt;
			Energy myEnergy = Energy.GetCachedById(receipt.CurrencyId);
			// A currency id with no cached Energy is ignored, so the conversion is dropped without
			// any update.
			if(myEnergy != null)
			{
				EnergyUpdate(myEnergy.Name, receipt.Balance);
			}
		}

		/// <summary>
		/// Modify energy 
		/// </summary>
		/// <param name="name">Energy name</param>
		/// <param name="balance">Energy value</param>
		private void EnergyUpdate(string name, int balance)
		{
			// Balances for names that were never synced are dropped. Sync has to create the status
			// first.
			if (EnergyStatusMap.ContainsKey(name))
			{
				EnergyStatus status = EnergyStatusMap[name];
				if (status != null)
				{
					status.UpdateCurrentEnergy(balance);
					// The notification is rescheduled after every balance change, so the alert
					// time follows the new balance.
					status.ScheduleLocalNotification();
				}
			}
		}

		/// <summary>
		/// Gets the copy of energy map.
		/// </summary>
		/// <returns>The copy of energy map</returns>
		public Dictionary<string, EnergyStatus> GetAllCached()
		{
			// The caller always gets a new dictionary. Adding or removing entries in it does not
			// change the bank, but the EnergyStatus objects are shared with the bank.
			if (EnergyStatusMap.Count > 0)
			{
				return new Dictionary<string, EnergyStatus>(EnergyStatusMap);
			}
			return new Dictionary<string, EnergyStatus>();
		}

		/// <summary>
		/// Return an copy of the EnergyStatus in the bank
		/// </summary>
		/// <param name="name">Energy name</param>
		/// <returns>The copy of the EnergyStatus in the bank</returns>
		public EnergyStatus GetCached(string name)
		{
			if(name == null) {
				throw new ArgumentNullException("name");
			}

			if (EnergyStatusMap.ContainsKey(name))
			{
				// This returns the stored instance itself, so changes made by the caller affect
				// the bank.
				return EnergyStatusMap[name];
			}
			return null;
		}

		/// <summary>
		/// Add status to the cache
		/// </summary>
		/// <param name="name">Name of energy status</param>
		/// <param name="status">energy status</param>
		internal void AddOrUpdateEnergyStatus(string name, EnergyStatus status)
		{
			EnergyStatusMap[name] = status;
		}

		/// <summary>
		/// Gets the time until full recharge.
		/// </summary>
		/// <returns>The time until full recharge.</returns>
		public double GetTimeUntilFullRecharge(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			// This throws when no energy rules are loaded yet. That check runs before the name
			// lookup, so missing rules are reported ahead of an unsynced name.
			EnergyManager.Instance.IsEnergyMapEmpty();
			if (EnergyStatusMap.ContainsKey(name))
			{
				EnergyStatus status = EnergyStatusMap[name];
				// The unit now recharging counts as recovered because its remaining time is added
				// separately. When the balance is already at max, the product term is zero.
				int recoveredEnergy = status.CurrentEnergy != status.MaxEnergy ? status.CurrentEnergy + 1 : status.MaxEnergy;
				// Example: max 5, current 2, 30 s to the next unit and a 60 s recharge gives 30 +
				// (5 - 3) * 60 = 150 s. At max this gives TimeLeftToNextEnergy alone.
				double timeToFullRecharge = status.TimeLeftToNextEnergy + (status.MaxEnergy - recoveredEnergy) * status.RechargeDuration;
				return timeToFullRecharge;
			}
			else
			{
				throw new Exception("Please sync this energy to this user");
			}
		}

		/// <summary>
		/// Gets the time to recharge next unit.
		/// </summary>
		/// <returns>The time to recharge next unit.</returns>
		public double GetTimeToRechargeNextUnit(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			EnergyManager.Instance.IsEnergyMapEmpty();
			if (EnergyStatusMap.ContainsKey(name))
			{
				EnergyStatus status = EnergyStatusMap[name];
				return status.TimeLeftToNextEnergy;
			}
			else
			{
				throw new Exception("Please sync this energy to this user");
			}
		}

		/// <summary>
		/// Add energy to certain energy
		/// </summary>
		/// <param name="name">Energy name</param>
		/// <param name="amount">The amount to Credit</param>
		/// <param name="callback">call back function.</param>
		///<exception cref="System.ArgumentNullException(string)">If <see cref="name"/> is <c>null</c>.</exception>
		///<exception cref="System.Exception">If the energy has not been synced to this user.</exception>
		public void Credit(string name, int amount, Action<EnergyStatus, FENRERENError> callback)
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			EnergyManager.Instance.IsEnergyMapEmpty();
			if (EnergyStatusMap.ContainsKey(name))
			{
				// EnergyMap[name] throws KeyNotFoundException if the rules no longer hold a name
				// that is still in the bank.
				EnergyManager.Instance.RechargeEnergy(ProfileId, amount, EnergyStatusMap[name].RuleIndex, EnergyManager.Instance.EnergyMap[name], ((receipt, error) =>
				{
					if (error == null)
					{
						// The server balance replaces the local value. On error the local status
						// stays as it was, but the callback still runs.
						EnergyUpdate(name, receipt.Balance);
					}
					if(callback != null) {
						// The status is read when the callback runs, so it reflects the update
						// made just above.
						callback(EnergyStatusMap[name], error);
					}
				}));
			}
			else
			{
				throw new Exception("Please sync this energy to this user");
			}
		}

		/// <summary>
		/// Remove energy from certain type of energy pool
		/// </summary>
		/// <param name="name">Energy name</param>
		/// <param name="amount">The amount to Debit</param>
		/// <param name="callback">Callback function.</param>
		///<exception cref="System.ArgumentNullException(string)">If <see cref="name"/> is <c>null</c>.</exception>
		///<exception cref="System.Exception">If the energy has not been synced to this user.</exception>
		public void Debit(string name, int amount, Action<EnergyStatus, FENRERENError> callback) 
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			EnergyManager.Instance.IsEnergyMapEmpty();
			if (EnergyStatusMap.ContainsKey(name))
			{
				// ConsumeEnergy negates the amount, so callers pass a positive number to spend
				// units.
				EnergyManager.Instance.ConsumeEnergy(ProfileId, amount, EnergyStatusMap[name].RuleIndex, EnergyManager.Instance.EnergyMap[name], ((receipt, error) =>
				{
					if (error == null)
					{
						EnergyUpdate(name, receipt.Balance);
					}
					if(callback != null) {
						callback(EnergyStatusMap[name], error);
					}
				}));
			}
			else
			{
				throw new Exception("Please sync this energy to this user");
			}
		}

		/// <summary>
		/// Validates the current energy. And call the handler when got the result
		/// </summary>
		/// <param name="forceUpdate">If set to <c>true</c> force to update the current energy based on local time.</param>
		/// <param name="name">The name of the energy</param>
		/// <param name="callback">Callback with the updated EnergyStatus and error if there is any.</param>
		internal void ValidateCurrentEnergy(bool forceUpdate, string name, Action<EnergyStatus, FENRERENError> callback)
		{
			// There is no null check on name here. A null name makes ContainsKey throw
			// ArgumentNullException.
			EnergyManager.Instance.IsEnergyMapEmpty();
			if (EnergyStatusMap.ContainsKey(name))
			{
				EnergyManager.Instance.GetCurrentEnergy(ProfileId, EnergyStatusMap[name].RuleIndex, EnergyManager.Instance.EnergyMap[name], ((receipt, error) =>
				{
					if (error == null )
					{
						if (forceUpdate)
						{
							// A successful call with no receipt is treated as a full balance, the
							// upper bound of the current rule.
							int energyBalance = receipt != null ? receipt.Balance :EnergyManager.Instance.EnergyMap[name].Bounds[EnergyStatusMap[name].RuleIndex].Upper;
							EnergyUpdate(name, energyBalance);
						}
					}
					if (callback != null)
					{
						callback(EnergyStatusMap[name], error);
					}
				}));
			}
			else
			{
				throw new Exception("Please sync this energy to this user");
			}
		}

		/// <summary>
		/// Sync energy from server with a callback function. Assume internet is availlable
		/// </summary>
		/// <param name="name">name of the energy</param>
		/// <param name="callback">The callback function</param>
		public void Sync(string name, Action<EnergyStatus, FENRERENError> callback) {
			Sync(name, string.Empty, callback);
		}

		/// <summary>
		/// Sync energy from server with a callback function. Assume internet is availlable and message gets displayed when energy is full
		/// </summary>
		/// <param name="name">name of the energy</param>
		/// <param name="message">The message to display when energy is full</param>
		/// <param name="callback">The callback function</param>
		public void Sync(string name, string message, Action<EnergyStatus, FENRERENError> callback) 
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}

			// A cached rule skips the network fetch. Otherwise all rules are fetched once and the
			// name is checked again.
			if (Energy.GetCachedByName(name) != null) {
				Sync(name, 0, message, callback);
			} else {
				// A fetch error is not passed on. It shows up only as "Energy name is invalid"
				// when the name is still unknown.
				Energy.GetAll(((energies, error) => {
					if (Energy.GetCachedByName(name) != null) {
						Sync(name, 0, message, callback);
					} else {
						
						if (callback != null)
						{
							callback(null, new FENRERENError("Energy name is invalid"));
						}
					}
				}));
			}
		}

		/// <summary>
		/// Sync all available energy from server with a callback.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void SyncAll(Action<Dictionary<string, EnergyStatus>, FENRERENError> callback) {
			SyncAll(string.Empty, callback);
		}

		/// <summary>
		/// Sync energy from server with a callback function. Assume internet is availlable and message gets displayed when energy is full
		/// </summary>
		/// <param name="message">The message to display when energy is full</param>
		/// <param name="callback">The callback function</param>
		public void SyncAll(string message, Action<Dictionary<string, EnergyStatus>, FENRERENError> callback) {
			Energy.GetAll(((energies, error) => {
				// These counters are shared by every per-energy sync started below. The callback
				// fires once, after the last one reports.
				int counter = 0; int failCount = 0;

				Action<EnergyStatus, FENRERENError> syncCallbackAll = delegate(EnergyStatus status, FENRERENError statusCreateError) {

					counter++;
					if (statusCreateError != null) { failCount++; }

					// With no energies this count is never reached, so that case is answered before the loop.
					// Any sync that never reports also keeps the callback from running.
					if (counter == energies.Count) {
						var createEnergyBankError = (FENRERENError)null;
						if (failCount > 0) {
							createEnergyBankError = new FENRERENError(failCount + " energy status failed to sync");
						}
						if (callback != null) {
							callback(this.GetAllCached(), createEnergyBankError);
						}
					}
				};

				if (energies.Count == 0) {
					if (callback != null) {
						callback(this.GetAllCached(), error);
					}
					return;
				}

				foreach(Energy energy in energies.Values) {
					// Every energy is synced with rule index 0. Rule indexes are not chosen per
					// energy.
					Sync(energy.Name, 0, message, syncCallbackAll);
				}
			}));
		}

		/// <summary>
		/// Sync the EnergyBank with server's status
		/// Server's Energy will acting as the source of truth
		/// After calling Sync, developers can call ToString to print out the Energybank information.
		/// </summary>
		/// <param name="name">Name of the energy to </param>
		/// <param name="ruleIndex">Rule index of the energy</param>
		/// <param name="message">The message to display when energy is full</param>
		/// <param name="callback">The callback function based on whether the EnergyStatus has been synced</param>
		private void Sync(string name, int ruleIndex, string message, Action<EnergyStatus, FENRERENError> callback) 
		{
			// This validates before ApplyEnergyToUser so that an unknown name or rule index throws
			// before any status is created.
			EnergyManager.Instance.EnergyInformationValidation(name, ruleIndex);
			EnergyManager.Instance.ApplyEnergyToUser(this, name, ruleIndex, message, callback);
		}

		/// <summary>
		/// Registering the timer handler, to be notified a every tick of the Energy timer of the EnergyStatus corresponding to the name passed in
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The timer handler to be invoked. <para/>
		/// Handlers will be passed a <see cref="TimerArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<TimerArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void AddTimerHandler(string name, EventHandler<TimerArgs> handler)
		{
			// Handlers attach to the current EnergyStatus instance. A status stored later by
			// AddOrUpdateEnergyStatus will not carry them.
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnEnergyTimerUpdate += handler;
		}

		/// <summary>
		/// Deregistering the timer handler, to be notified a every tick of the Energy timer of the EnergyStatus corresponding to the name passed in
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The timer handler to be removed. <para/>
		/// Handlers will be passed a <see cref="TimerArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<TimerArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void RemoveTimerHandler(string name, EventHandler<TimerArgs> handler)
		{
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnEnergyTimerUpdate -= handler;
		}


		/// <summary>
		/// Registering the timer handler, to be notified on a full recharge of the Energy of the EnergyStatus corresponding to the name passed in
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The value update handler to be invoked.<para/>
		/// Handlers will be passed a <see cref="EnergyArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<EnergyArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void AddMaxUnitReachedHandler(string name, EventHandler<EnergyArgs> handler)
		{
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnMaxEnergyReached += handler;
		}

		/// <summary>
		/// Deregistering the timer handler, to be notified on a full recharge of the Energy of the EnergyStatus corresponding to the name passed in
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The value update handler to be removed. <para/>
		/// Handlers will be passed a <see cref="EnergyArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<EnergyArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void RemoveMaxUnitReachedHandler(string name, EventHandler<EnergyArgs> handler)
		{
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnMaxEnergyReached -= handler;
		}

		/// <summary>
		/// Registering the timer handler, to be notified when the energy balance of the Energy of the EnergyStatus corresponding to the name passed in
		/// changes. This can either be because of a recharge or a consume.
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The value update handler to be invoked every tick. <para/>
		/// Handlers will be passed a <see cref="EnergyArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<EnergyArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void AddValueUpdateHandler(string name, EventHandler<EnergyArgs> handler)
		{
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnEnergyUpdate += handler;
		}

		/// <summary>
		/// Deregistering the timer handler, to be notified when the energy balance of the Energy of the EnergyStatus corresponding to the name passed in
		/// changes. This can either be because of a recharge or a consume.
		/// </summary>
		/// <param name="name">The name of the Energy</param>
		/// <param name="handler">The value update handler to be removed. <para/>
		/// Handlers will be passed a <see cref="EnergyArgs"/> object.</param>
		///<exception cref="System.ArgumentNullException(string)">if <see cref="name"/> is <c>null</c>.</exception> 
		///<exception cref="System.ArgumentNullException(EventHandler<EnergyArgs>)">if <see cref="handler"/> is <c>null</c></exception>
		///<exception cref="System.ArgumentException()">if <see cref="EnergyBank"/> does not contain the Energy and <see cref="EnergyStatus"/></exception>
		public void RemoveValueUpdateHandler(string name, EventHandler<EnergyArgs> handler)
		{
			CheckHandlerRequiredParameters(name, handler);
			EnergyStatus status = IsEnergyStatusExisted(name);

			status.OnEnergyUpdate -= handler;
		}
		
		private void CheckHandlerRequiredParameters(string name, System.Object handler)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
		}

		private EnergyStatus IsEnergyStatusExisted(string name)
		{
			// GetCached throws on a null name, but CheckHandlerRequiredParameters already rejects
			// null first.
			EnergyStatus status = GetCached(name);

			if (status == null)
			{
				throw new ArgumentException("EnergyBank does not contain the specified energy");
			}

			return status;
		}

		/// <summary>
		/// Enables the notification for the energy of the given <paramref name="energyName"/>.
		/// </summary>
		/// <param name="energyName">The name of the energy.</param>
		/// <param name="message">The message to display when the notification is triggered.</param>
		public void EnableNotification(string energyName, string message) {
			EnergyStatus status;
			// An unknown name is only logged and does not throw, unlike the handler methods.
			if (EnergyStatusMap.TryGetValue(energyName, out status)) {
				status.EnableNotification(message);
			} else {
				Logger.E("Energy not synced: " + energyName);
			}
		}

		/// <summary>
		/// Disables the notification for the energy of the given <paramref name="energyName"/>.
		/// </summary>
		/// <param name="energyName">The name of the energy.</param>
		public void DisableNotification(string energyName) {
			EnergyStatus status;
			if (EnergyStatusMap.TryGetValue(energyName, out status)) {
				status.DisableNotification();
			} else {
				Logger.E("Energy not synced: " + energyName);
			}
		}

		/// <summary>
		/// Disables all notifications for the energies in this bank.
		/// </summary>
		public void DisableAllNotifications() {
			foreach (EnergyStatus energyStatus in EnergyStatusMap.Values) {
				energyStatus.DisableNotification();
			}
		}

		// Required to conform with ISerializable Interface
		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// This keeps only the base class data.
			base.GetObjectData(info, context);
		}
	}
}
