/*
 * Keeps a two-player PVP round in step over a PhotonView. The Send methods broadcast pet choice,
 * attacks, launches and round completion as encrypted RPCs, and the matching RPC handlers update
 * SlingGameManager or raise events. Each message carries the sender's user id and the current
 * round, and handlers ignore messages from other rounds. Because messages go to all players via
 * the server, the sender receives its own copy, which is how the local side of each handshake is
 * recorded. Disconnects reported by MultiplayerService are forwarded through OnDisconnect.
 */
using UnityEngine;
using LORVINOR.Base;

public class PVPDataController : MonoBehaviour 
{
	private PhotonView photonView;

	/// <summary>
	/// These fields hold the round number in which each side last selected a pet or finished, not a
	/// flag, so they need no reset between rounds.
	/// </summary>
	private int playerPetSelected;
	private int enemyPetSelected;
	private int playerRoundDone;
	private int enemyRoundDone;

	public event System.Action OnReadyToBattle;
	public event System.Action OnRoundDone;
	public event System.Action<bool> OnDisconnect;

    /// <summary>
    /// The opponent's pet choice for the current round, set in PlayerPetSelected.
    /// </summary>
    public int activeEnemyPetIndex;

	void Awake()
	{
		playerPetSelected = 0;
		enemyPetSelected = 0;
		playerRoundDone = 0;
		enemyRoundDone = 0;

		photonView = this.gameObject.GetComponent<PhotonView>();

		// Subscribes only if the service already exists; Cleanup assumes that it still does.
		if (MultiplayerService.Instance != null)
		{
			MultiplayerService.Instance.OnPlayerDisconnect += HandleOnPlayerDisconnect;
			MultiplayerService.Instance.OnPhotonDisconnect += HandleOnPhotonDisconnect;
		}
	}

	public void Cleanup()
	{
		MultiplayerService.Instance.OnPlayerDisconnect -= HandleOnPlayerDisconnect;
		MultiplayerService.Instance.OnPhotonDisconnect -= HandleOnPhotonDisconnect;
	}

	private void HandleOnPlayerDisconnect(PhotonPlayer obj)
	{
		if (OnDisconnect != null)
		{
			// true when the disconnected player is this client, false when it is the opponent.
			OnDisconnect(System.Object.ReferenceEquals(obj, PhotonNetwork.player));
		}
	}

	private void HandleOnPhotonDisconnect()
	{
		if (OnDisconnect != null)
		{
			// Losing the Photon connection is always reported as affecting the local side.
			OnDisconnect(true);
		}
	}

	public void SendSelectedPet(int activePetIndex)
	{
        photonView.RpcSecure("PlayerPetSelected", PhotonTargets.AllViaServer, true, new object[] { Singleton<UserCore>.Instance.mUser.UserId, SlingGameManager.instance.currentRound, activePetIndex });
		DLog.Log("SEND SELECT PET: " + SlingGameManager.instance.currentRound + " " + activePetIndex, DLogColor.CYAN);
	}

	public void SendAttack(int attack, int def)
	{
		photonView.RpcSecure("PlayerBattleEvent", PhotonTargets.AllViaServer, true, new object[] { Singleton<UserCore>.Instance.mUser.UserId, SlingGameManager.instance.currentRound, attack, def });
		DLog.Log("SEND ATTACK PVP: " + attack + " " + def, DLogColor.CYAN);
    }

	public void SendRoundDone()
	{
		photonView.RpcSecure("PlayerRoundDone", PhotonTargets.AllViaServer, true, new object[] { Singleton<UserCore>.Instance.mUser.UserId, SlingGameManager.instance.currentRound });
        DLog.Log("SEND ROUD DONE: " + SlingGameManager.instance.currentRound, DLogColor.CYAN);
    }

	public void SendLaunchedPet(Vector2 direction, float heavyness)
	{
		photonView.RpcSecure("PlayerPetLaunched", PhotonTargets.AllViaServer, true, new object[] { Singleton<UserCore>.Instance.mUser.UserId, SlingGameManager.instance.currentRound, direction.x, direction.y, heavyness });
		DLog.Log("SEND PET LAUNCHED: " + SlingGameManager.instance.currentRound, DLogColor.CYAN);
	}

	[RPC]
    private void PlayerPetSelected(string playerId, int round, int selectedPet)
    {
        DLog.Log("RECIEVED SELECT PET: " + playerId + " " + selectedPet, DLogColor.CYAN);
        if (round == SlingGameManager.instance.currentRound)
        {
            if (playerId != Singleton<UserCore>.Instance.mUser.UserId)
            {
                activeEnemyPetIndex = selectedPet;
                enemyPetSelected = SlingGameManager.instance.currentRound;
            }
            else
            {
                playerPetSelected = SlingGameManager.instance.currentRound;
            }
        }

        // Both values must equal the current round. In round 3, the opponent's message sets
        // enemyPetSelected to 3 and this client's echoed message sets playerPetSelected to 3;
        // whichever arrives second raises OnReadyToBattle.
        if (enemyPetSelected == SlingGameManager.instance.currentRound && playerPetSelected == SlingGameManager.instance.currentRound)
        {
            if( OnReadyToBattle != null )
            {
                OnReadyToBattle();
            }
        }
    }

    [RPC]
    private void PlayerRoundDone(string playerId, int round)
    {
        DLog.Log("RECIEVED ROUND DONE: " + playerId + " " + round, DLogColor.CYAN);
        if (round == SlingGameManager.instance.currentRound)
        {
            if (playerId != Singleton<UserCore>.Instance.mUser.UserId)
            {
                enemyRoundDone = SlingGameManager.instance.currentRound;
            }
            else
            {
                playerRoundDone = SlingGameManager.instance.currentRound;
            }
        }

        if (enemyRoundDone == SlingGameManager.instance.currentRound && playerRoundDone == SlingGameManager.instance.currentRound)
        {
            // Round completion goes straight to battleResult rather than through the OnRoundDone
            // event.
            SlingGameManager.instance.battleResult.OnRoundDone();
        }
    }

    [RPC]
    private void PlayerBattleEvent(string playerId, int round, int attack, int def)
    {
        DLog.Log("RECIEVED BATTLE EVENT: " + playerId + " " + round + " " + attack + " " + def, DLogColor.CYAN);
        if (round == SlingGameManager.instance.currentRound)
        {
            // Events from both players, including this client's own echo, are added under the
            // sender's id.
            SlingGameManager.instance.battleResult.AddBattleEvent( playerId, attack, def);
		}
	}

	[RPC]
	private void PlayerPetLaunched(string playerId, int round, float x, float y, float heavyness)
	{
		DLog.Log("RECIEVED PET LAUNCHED: " + playerId + " " + round + " " + x + " " + y, DLogColor.CYAN);
		if (round == SlingGameManager.instance.currentRound)
		{
			// Only the opponent's launch is replayed on the ghost pet; this client's own echo is
			// ignored.
			if(playerId != Singleton<UserCore>.Instance.mUser.UserId)
			{
				SlingGameManager.instance.ghostPet.LaunchGhostPet(new Vector2(x,y), heavyness );
			}
		}
	}
}
