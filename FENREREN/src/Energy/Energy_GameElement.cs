using System;
using UnityEngine;
using System.Timers;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

using FENREREN.Core;
using FENREREN.Core.Storage;
using FENREREN.Core.GroupMonitorService;
using FENREREN.Core.Utils;

namespace FENREREN.Energy{
	/**
	 * A class containing the energy fields and methods.
	 * Contains logic related to counting down to next energy
	 * and updating the energy
	 **/
	public class EnergyArgs : EventArgs {
		public EnergyArgs() : base() {

		}
		public string EnergyName {
			get;
			set;
		}
		public int CurrentEnergy {
			get;
			set;
		}
	}

	public class TimerArgs : EventArgs {
		public TimerArgs() : base() {

		}
		public string EnergyName {
			get;
			set;
		}
		public int TimeLeft {
			get;
			set;
		}
	}

	[Serializable]
	public class EnergyStatus : FENRERENSerializableData{
		/// <summary>
		/// RechargeRate is seconds per energy unit, because the timer ticks once a second and
		/// counts down from this value.
		/// </summary>
		internal EnergyStatus(string EnergyName, int MaxEnergy, int MinEnergy, int CurrentEnergy, int BoundsIndex, string message, int RechargeRate) {			
			/* 
			 * Creates the revelant fields when it has to create a new file
			 * */
			this.EnergyName = EnergyName;
			this.MaxEnergy = MaxEnergy;
			this.MinEnergy = MinEnergy;
			this.CurrentEnergy = CurrentEnergy;
			RuleIndex = BoundsIndex;
			RechargeDuration = RechargeRate;
			TimeLeftToNextEnergy = 0;
			LocalNotificationsMessage = message;

			//If the energy is regenerating, the timer will start.
			RechargeEnergyTimerCheck();
		}

		internal EnergyStatus(SerializationInfo info, StreamingContext context)
			: base(info, context) {

			/*
			 *Fetches the relevant information and updates the time on read back.
			 */

			UpdateTimeLeft();
		}

		internal event EventHandler<EnergyArgs> OnMaxEnergyReached {
			add {
				MaxEnergyReachedInvoker += value;
			}
			remove {
				MaxEnergyReachedInvoker -= value;
			}
		}

		internal event EventHandler<EnergyArgs> OnEnergyUpdate {
			add {
				UpdateCurrentEnergyInvoker += value;
			}
			remove {
				UpdateCurrentEnergyInvoker -= value;
			}
		}

		internal event EventHandler<TimerArgs> OnEnergyTimerUpdate {
			add {
				EnergyTimerInvoker += value;
			}
			remove {
				EnergyTimerInvoker -= value;
			}
		}
		internal EventHandler<EnergyArgs> UpdateCurrentEnergyInvoker;
		internal EventHandler<EnergyArgs> MaxEnergyReachedInvoker;
		internal EventHandler<TimerArgs> EnergyTimerInvoker;

		public string EnergyName{ get; internal set; }
		internal int RuleIndex { get; set; }
		public int RechargeDuration { get; internal set; }
		public int CurrentEnergy{ get; private set; }
		internal int MaxEnergy{ get; set; }
		internal int MinEnergy{ get; set; }
		private bool CountingDown{ get; set; }

		[SkipSerialization]
		private Timer RechargeTimer{ get; set; }

		internal int TimeLeftToNextEnergy { get; private set; }
		private DateTime LastQuitTime { get; set; }
		private string LocalNotificationsMessage { get; set; }
	
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void UpdateIndexBounds(int MaxEnergy, int MinEnergy, int BoundsIndex, string message, int RechargeRate) {
			/*
			 * This method is called to update the energy when the user logs in.
			 * The bounds can be changed by a configuration and this method adapts
			 * the current energy to updated bounds.
			 * */
			
			this.MaxEnergy = MaxEnergy;
			this.MinEnergy = MinEnergy;
			RuleIndex = BoundsIndex;
			RechargeDuration = RechargeRate;
			LocalNotificationsMessage = message;
			RechargeEnergyTimerCheck();
		}

		private void RechargeEnergyTimerCheck() {

			//If for some reason it is already counting down, it will not
			//call the method
			if (CountingDown && TimeLeftToNextEnergy>0) {
				return;
			}
			//If it below max energy, the timer will start
			if (CurrentEnergy < MaxEnergy) {
				StartEnergyRechargeTimer();
			}
		}

		private void StartEnergyRechargeTimer() {

			/*
			 * This method is called to generate a new "energy" to the total
			 * and then start the count down until the next energy.
			 * */
			
			CountingDown = true;
			// Minus one because the tick that finds zero adds the unit. With a duration of 5 the
			// ticks show 3,2,1,0 and the next tick adds energy, so one unit takes 5 seconds.
			TimeLeftToNextEnergy = RechargeDuration - 1;
			// Only one timer is created; later restarts just reset the counter, which the running
			// timer keeps counting.
			if (RechargeTimer == null) {
				RechargeTimer = new Timer(1000);
				RechargeTimer.Elapsed += TimeElapsed;
				RechargeTimer.Enabled = true;
				RechargeTimer.Start();
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void TimeElapsed(object	sender , System.Timers.ElapsedEventArgs e ) {

			/*
			 * An hour glass ticks every second and this is the corresponding
			 * activity for this mini hour glass.
			 * NOTE: The timers elapsed method is NOT executed on Unity's main thread.
			 * It should NOT call Unity API or any other SDK member.
			 * Member of this class that execute in another thread must be marked as
			 * thread safe.
			 **/
			
			if (RechargeTimer != null) {
				// Runs on a thread-pool thread. These fields are changed here and from the main
				// thread, so every method that changes them holds this object's lock.
				if (TimeLeftToNextEnergy > 0) {
					TimeLeftToNextEnergy -= 1;
					SendTimeLeftInvoker(TimeLeftToNextEnergy);
				} else {
					// Adding a unit goes through UpdateCurrentEnergy, which then starts the next
					// countdown through RechargeEnergyTimerCheck.
					UpdateCurrentEnergy(CurrentEnergy + 1);
					SendTimeLeftInvoker(TimeLeftToNextEnergy);
				}
			}
		}

		private void ResetCounter(bool isMax) {
			if (isMax) {
				CountingDown = false;
				// At max the timer is disposed, so the next time energy drops below max a new one
				// is created.
				TimerDispose();
				TimeLeftToNextEnergy= 0;
			} else {
				CountingDown = true;
			}
			SendTimeLeftInvoker(TimeLeftToNextEnergy);
		}

		private void SendTimeLeftInvoker(int timeLeft){
			TimerArgs argsOut = new TimerArgs ();
			argsOut.TimeLeft = timeLeft;
			argsOut.EnergyName = EnergyName;
			if (EnergyTimerInvoker != null) {
				EnergyTimerInvoker (this, argsOut);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void UpdateCurrentEnergy(int updatedEnergy) {
			/*
			 * This method executes an energy update. It is called from different threads and is thread safe
			 * */
						/*
			 * If the current energy is the max energy and updatedEnergy is current energy no change is made
			 * */
			if (CurrentEnergy == MaxEnergy && CurrentEnergy == updatedEnergy) {
				ResetCounter(true);
				return;
			}

			// Values above MaxEnergy are capped; values below MinEnergy are not clamped here.
			CurrentEnergy = Math.Min(updatedEnergy, MaxEnergy);  //Maximum energy reached
			ResetCounter((CurrentEnergy == MaxEnergy));
			EnergyArgs argsOut = new EnergyArgs ();
			argsOut.CurrentEnergy = CurrentEnergy;
			argsOut.EnergyName = EnergyName;

			/*
			 * Once the new energy has been set is checks if an event needs to be invoked.
			 * */
			if (UpdateCurrentEnergyInvoker != null) {
				UpdateCurrentEnergyInvoker (this, argsOut);
			}
			if (CurrentEnergy == MaxEnergy && MaxEnergyReachedInvoker != null) {
				MaxEnergyReachedInvoker (this,argsOut);
			}

			//If the start energy was not at max energy when the user logged in the energy
			//will be recharged and the count down will start from 0.
			RechargeEnergyTimerCheck();
		}

		private void TimerDispose() {
			/*
			 * This class should be called if the timer needs to be stopped 
			 * */
			if(RechargeTimer!= null){
				RechargeTimer.Stop();
				RechargeTimer.Enabled = false;
				// The handler is detached before Dispose, so a tick already queued does not reach
				// this object after the timer is set to null.
				RechargeTimer.Elapsed -= TimeElapsed;
				RechargeTimer.Dispose();
				RechargeTimer = null;
			}
		}


		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void UpdateOnQuit () {
			/*
			 * Called when the user quits the game
			 * */
			LastQuitTime = DateTime.Now;
			Logger.I ("LastQuitTime: " + LastQuitTime.ToString());
			TimerDispose();
		}

		public void EnableNotification(string message){
			LocalNotificationsMessage = message;
			ScheduleLocalNotification ();
		}

		public void DisableNotification(){
			LocalNotificationsMessage = null;
			ScheduleLocalNotification ();
		}

		internal void ScheduleLocalNotification(){
			// Seconds until full: the time left on the current unit plus a full duration for each
			// unit after it. With max 10, current 7, 30 left and duration 60, that is 30 + 2*60 =
			// 150.
			double time = CountingDown ? TimeLeftToNextEnergy + ((MaxEnergy - CurrentEnergy - 1) * RechargeDuration) : 0;
			if(string.IsNullOrEmpty(LocalNotificationsMessage)){
				// If no message, we'll erase a notification scheduled. Notice, not necessarily
				// a notification scheduled.
				time = 0d;
			}
			Logger.I ("Time till local notification (" + EnergyName + "): " + time);
			// The id is made from the energy name, so each energy has at most one pending
			// notification.
			string notificationId = "fenreren_" + EnergyName;
			GMSMessage message = new GMSMessage( "SCHEDULE_LOCAL_NOTIFICATIONS", GetType().Name);
			message.Info = new Dictionary<string, object>();
			message.Info.Add("notificationId", notificationId);
			message.Info.Add("message", LocalNotificationsMessage);
			message.Info.Add("time", time);

			GroupMonitorServiceHandler.Instance.Post(message);
		}

		protected void GetObjectData(SerializationInfo info, StreamingContext context) {

			/*
			 *  This method is called from FENRERENSerializableData as a parent
			 *  class that handles the serialization.
			 * */

			LastQuitTime = DateTime.Now;
			TimerDispose();
			base.GetObjectData(info, context);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void UpdateTimeLeft () {

			/*
			 * Sets the status of the energy to the correct amount by checking the serialized Quit time.
			 * It will also add energy to the bucket if this exceeds RechargeDuration.
			 * */

			TimeSpan span;
			DateTime now = DateTime.Now;
			span = now.Subtract (LastQuitTime);
			int elapsedSeconds = (int)span.TotalSeconds;
			// Seconds since the saved unit began: its countdown ends the first unit, and each full
			// duration after it adds one more. Integer division drops any remainder. It throws when
			// RechargeDuration is zero.
			int prevEnergyLeft = TimeLeftToNextEnergy;
			int sinceUnitStart = elapsedSeconds + RechargeDuration - prevEnergyLeft;
			int gainedEnergy = sinceUnitStart / RechargeDuration;
			if (CurrentEnergy <= MaxEnergy) {
				UpdateCurrentEnergy(Math.Min(CurrentEnergy + gainedEnergy, MaxEnergy));
			}

			// The time left is what remains of the unit in progress. With 30 left, duration 60
			// and 100 seconds away, two units are gained and 60 - 10 = 50 seconds remain.
			int updatedTimeLeft = (CurrentEnergy == MaxEnergy) ? 0 : RechargeDuration - sinceUnitStart % RechargeDuration;
			TimeLeftToNextEnergy = updatedTimeLeft;
			// The timer is created only if catch-up left a countdown running but no live timer, as
			// after a reload.
			if (CountingDown && TimeLeftToNextEnergy > 0 && RechargeTimer == null) {
				RechargeTimer = new Timer(1000);
				RechargeTimer.Elapsed += TimeElapsed;
				RechargeTimer.Enabled = true;
				RechargeTimer.Start();
			}
		}

		public override string ToString() {
			return string.Format("[EnergyStatus: EnergyName={0}, RechargeRate={1}, CurrentEnergy={2}, TimeLeft={3}]", EnergyName, RechargeDuration, CurrentEnergy, TimeLeftToNextEnergy);
		}
	}

}
