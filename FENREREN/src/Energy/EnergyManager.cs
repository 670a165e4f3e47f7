using System.Collections.Generic;
using FENREREN.Core.Utils;
using FENREREN.Core.Storage;
using FENREREN.Core;
using System;
using System.Runtime.Serialization;
using Util = FENREREN.Core.Utils.Util;

namespace FENREREN.Energy
{
	/// <summary>
	/// A lazily created singleton that holds the rule cache (by name and by id) and starts the
	/// server coroutines. It is not thread safe.
	/// </summary>
	internal class EnergyManager
	{
		private static EnergyManager sInstance;

		private EnergyController mController;

		/// <summary>
		/// The energy map ( from energy name -> Energy . ) This is a cache
		/// </summary>
		internal Dictionary<string, Energy> EnergyMap { get; set; }

		/// <summary>
		/// The energy map from energyId to energy.
		/// </summary>
		internal Dictionary<string, Energy> EnergyMapById { get; set; }

		internal DateTime? LastUpdatedTime { get; private set; }

		private EnergyManager ()
		{
			Logger.I ("Energy is on");
			mController = new EnergyController ();
			EnergyMap = new Dictionary<string, Energy>();
			EnergyMapById = new Dictionary<string, Energy> ();
			// Load fills this object's maps directly, so it does not read Instance, which is
			// still null while this constructor runs.
			Load ();
		}

		[LifecycleListener]
		internal class Lifecycle : ILifecycleListener
		{
			private EnergyManager mEnergy;

			public Lifecycle() {
				// Creating the listener forces the singleton to be created.
				mEnergy = EnergyManager.Instance;
			}

			public void OnAwake() { }
			public void OnStart() { }

			public void OnPlatformStart ()
			{
				mEnergy.Load ();
			}

			public void OnApplicationPause() { }

			public void OnApplicationResume() {
				mEnergy.Load ();
			}

			public void OnApplicationQuit() {
			}
		}

		public static EnergyManager Instance {
			get {
				if (sInstance == null) {
					sInstance = new EnergyManager ();
				}
				return sInstance;
			}
		}

		internal void UpdateLastUpdatedTime(DateTime? time) {
			LastUpdatedTime = time;
		}

		/// <summary>
		/// Store the energy maps in the file cache
		/// </summary>
		internal void Save() {
			// An empty cache is never written, so an empty rule list on the server leaves the old
			// file in place.
			if (Instance.EnergyMap.Count > 0 || Instance.EnergyMapById.Count > 0) {
				FileCacheService energyfile = StorageManager.GetFileCache ("USER_ENERGY_KEY", true);

				energyfile.SetObject ("Energy", FENRERENSerializableData.ConvertToListGeneric<Energy> (Instance.EnergyMap));
				energyfile.SetObject ("EnergyById", FENRERENSerializableData.ConvertToListGeneric<Energy> (Instance.EnergyMapById));
				
				energyfile.Save ((bool success) => {
					Logger.I ("Saving Energy: " + success); 
				});
			}
		}

		/// <summary>
		/// Grab the cached energy maps from file
		/// </summary>
		internal void Load ()
		{
			if (StorageManager.FileCache.ContainsKey("USER_ENERGY_KEY")) {
				FileCacheService energyfile = StorageManager.GetFileCache ("USER_ENERGY_KEY", false);

				try {
					if (energyfile.HasKey ("Energy")) {
						object energyMap = energyfile.GetObject ("Energy");
						if (energyMap != null) {
							// An unexpected stored type makes rawKVs null, and the result then
							// depends on ConvertToDictGeneric.
							List<KeyValuePair<string, Energy>> rawKVs = energyMap as List<KeyValuePair<string, Energy>>;
							EnergyMap = FENRERENSerializableData.ConvertToDictGeneric<Energy> (rawKVs);
						}
					}
					if (energyfile.HasKey ("EnergyById")) {
						object energyMapById = energyfile.GetObject ("EnergyById");
						if (energyMapById != null) {
							List<KeyValuePair<string, Energy>> rawKVs = energyMapById as List<KeyValuePair<string, Energy>>;
							EnergyMapById = FENRERENSerializableData.ConvertToDictGeneric<Energy> (rawKVs);
						}
					}

				} catch (SerializationException ) {
					Logger.W ("Failed to load energy info cache");
				}
			}
		}
		/// <summary>
		/// Sync the energy map from the server
		/// </summary>
		internal void GetEnergyRules(System.Action<Dictionary<string, Energy>, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.GetAllEnergy((energy, error)=>{
				if (energy != null && energy.Count > 0) {
					// Replacing the whole map drops names the server no longer returns. An empty
					// or failed result keeps the old cache.
					Instance.EnergyMap = energy;
                    EnergyMapById = new Dictionary<string, Energy>();
                    foreach (Energy e in energy.Values)
                    {
                        // Add throws on a duplicate Id, which would abort the callback below.
                        EnergyMapById.Add(e.Id, e);
                    }
					Instance.Save();
				}
				// The callback runs even on error and gets the raw server result, not the cache.
				callback(energy, error);
			}));
		}

        internal void GetEnergyRuleById(string energyId, System.Action<Energy, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.GetEnergy(energyId, (energy, error) =>
            {
                if (energy != null)
                {
                    // A renamed energy leaves its old name entry in EnergyMap.
                    EnergyMap[energy.Name] = energy;
                    EnergyMapById[energy.Id] = energy;
                    Instance.Save();
                }
                callback(energy, error);
            }));
        }

		/// <summary>
		/// Apply energy to the user 
		/// </summary>
		/// <param name="store">
		/// Energy store
		/// </param>
		/// <param name="energyName">
		/// The desired energy name
		/// </param>
		/// <param name="message">
		/// The message to show when convert out is trigger
		/// </param>
		internal void ApplyEnergyToUser(EnergyBank store, string energyName, int ruleIndex, string message, Action<EnergyStatus, FENRERENError> callback)
		{
			if (store == null)
			{
				throw new ArgumentNullException ("Store is empty");
			}
			if (Instance.EnergyMap.Count == 0)
			{
				throw new ArgumentNullException("Energy Map is empty. Please get energy rule");
			}
			EnergyInformationValidation(energyName, ruleIndex);

			EnergyStatus status = store.GetCached(energyName);
			if (status != null)
			{
				// An existing status is updated in place so that handlers already attached to it
				// stay in effect.
				status.UpdateIndexBounds(this.GetMaxEnergy(energyName, ruleIndex), this.GetMinEnergy(energyName, ruleIndex), ruleIndex, message, Instance.EnergyMap[energyName].RechargeDurations[ruleIndex]);
			}
			else
			{
				// A new status starts at the rule's upper bound, before the server balance is
				// known. The max value is passed twice, once as the starting current value.
				status = new EnergyStatus(energyName, 
				                                        this.GetMaxEnergy(energyName, ruleIndex), 
				                                        this.GetMinEnergy(energyName, ruleIndex), 
				                                        this.GetMaxEnergy(energyName, ruleIndex), 
				                                        ruleIndex, 
				                                        message, 
				                                        Instance.EnergyMap[energyName].RechargeDurations[ruleIndex]);
				store.AddOrUpdateEnergyStatus(energyName, status);
			}
			store.ValidateCurrentEnergy(true, energyName, delegate(EnergyStatus energyStatus, FENRERENError error) {
				if(error != null && error.Messages != null) {
					for (int i = 0; i < error.Messages.Count; i++) {
						// A server with no bank for this user is answered by crediting 0, which
						// creates the bank. That credit's callback replaces this one.
						if(error.Messages[i] == FENRERENError.EMPTY_CURRENCY_BANK_MESSAGE) {
							// create the energy bank when the server has none yet
							store.Credit(energyName, 0, callback);
							return;
						}
					}
				}
				if(callback != null) {
					callback (energyStatus, error);
				}
			});
		}

		internal int GetMaxEnergy(string energyName, int ruleIndex)
		{
            EnergyInformationValidation(energyName, ruleIndex);
			return Instance.EnergyMap[energyName].Bounds[ruleIndex].Upper;
		}

		internal int GetMinEnergy(string energyName, int ruleIndex)
		{
            EnergyInformationValidation(energyName, ruleIndex);
			return Instance.EnergyMap[energyName].Bounds[ruleIndex].Lower;
		}

		internal void EnergyInformationValidation(string energyName, int ruleIndex)
		{
			if (Instance.EnergyMap.Count == 0)
			{
				// Every validation failure is raised as ArgumentNullException, even when no
				// argument is null.
				throw new ArgumentNullException("Energy Map is empty. Please get energy rule");
			}
			if (!IsEnergyNameValid(energyName))
			{
				throw new ArgumentNullException("Energy type does not exist. Please get energy again.");
			}
			if (!IsEnergyRuleIndexIndexValid(energyName, ruleIndex))
			{
				throw new ArgumentNullException("RuleIndex out of bounds");
			}
		}

		private bool IsEnergyNameValid(string energyName)
		{
			return Instance.EnergyMap.ContainsKey(energyName) ? true : false;
		}

		private bool IsEnergyRuleIndexIndexValid(string energyName, int ruleIndex)
		{
			// Rule indexes are bounded by the Bounds list. RechargeDurations is assumed to be at
			// least as long as Bounds.
			return (ruleIndex >= 0 && ruleIndex < Instance.EnergyMap[energyName].Bounds.Count) ? true : false;
		}

		/// <summary>
		///Returning energy by  given  profile id 
		/// </summary>
		/// <param name="profileId">unique identifier for user</param>
		/// <param name="callback">the energy recepit ( include the amount of energy left, the time the ) or the error</param>
		internal void GetCurrentEnergy(string profileId, int ruleIndex, Energy energy, Action<InquiryReceipt, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.GetCurrentEnergy(profileId, ruleIndex, energy.Id, callback));
		}

		/// <summary>
		/// Updates the energy by given amount,profile id and energy
		/// </summary>
		/// <param name="amountOfEnergy">change in energy amount ( can negative , can be positive)</param>
		/// <param name="ruleIndex">Rule index of the given energy</param>
		/// <param name="profileId">Profile id of the given user</param>
		/// <param name="energy">the given energy</param>
		/// <param name="callback">The Inquiry receipt that has been created with the given Id </param>
		internal void ConsumeEnergy(string profileId,int amountOfEnergy, int ruleIndex, Energy energy, Action<InquiryReceipt, FENRERENError> callback) {
			// The amount is negated here, so a negative argument would add energy.
			FENRERENMain.StartCoroutine(mController.UpdateEnergy(-amountOfEnergy, ruleIndex, profileId, energy, callback));
		}

		internal void RechargeEnergy(string profileId,int amountOfEnergy, int ruleIndex, Energy energy, Action<InquiryReceipt, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.UpdateEnergy(amountOfEnergy, ruleIndex, profileId, energy, callback));
		}

		internal void IsEnergyMapEmpty() {
			if (EnergyMap.Count == 0) {
				throw new Exception("Please get Energy before using Energy function");
			}
		}
	}
}
