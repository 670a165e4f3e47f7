using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The PVP matchmaking scene: the controller the code finds by name (spelt "MatchakingController" in the code), with
    /// its join button (the controller's Join), the HUD (home button), the team pager (PVP cells) and the opponent's three pet cards.
    /// </summary>
    public static class Matchmaking
    {
        public static void Build()
        {
            MatchmakingController controller = Scenes.Create("MatchakingController", typeof(MatchmakingController)).GetComponent<MatchmakingController>();
            MainScene.Button(controller.joinButton.gameObject, controller.gameObject, "Join");
            controller.aMyPetScrollPanel.cellPrefab = (GameObject)Resources.Load("PetScrollCell");
            controller.aMyPetScrollPanel.isPVP = true;
            // The HUD, whose home button leaves through the controller (MainHudController.HomeButtonPressed finds it by name).
            GameObject panel = Scenes.Create("Panel", typeof(MainHudController));
            MainScene.Button(panel.transform.Find("HomeButton").gameObject, panel, "HomeButtonPressed");
            controller.timeCounter.transform.parent = controller.timerObject.transform;
            foreach (UILabel label in new[] { controller.otherRating, controller.otherWins, controller.otherLosses, controller.playerLabel2 }) label.transform.parent = controller.otherTeamInfoContainer.transform;
            controller.otherPetInfo = new[] { 1, 2, 3 }.Select(i => Scenes.Create("OtherPet" + i)).Select(card =>
            {
                card.transform.parent = controller.otherTeamInfoContainer.transform;
                return MainScene.PetCard(card);
            }).ToArray();
        }
    }
}
