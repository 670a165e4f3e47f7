/*
 * Fills labels with a pet's base stats and appends any nonzero boost from boostInfo.boostDict, so
 * attack 10 with a boost of 3 shows "10 (+3)". Zero boosts add nothing. SetPet does not write the
 * def label.
 */
using UnityEngine;

public class PetStatsView : MonoBehaviour
{
    public UILabel attack;
    public UILabel def;
    public UILabel health;
    public UILabel velocity;
    public UILabel bounciness;
    public UILabel bounces;

    public void SetPet( BattlePet pet)
    {
        attack.text = pet.PetInfo.attack.ToString();
        // boostDict must hold all five keys; the int cast truncates toward zero, so 2.7 shows
        // "(+2)" and -1.5 shows "(-1)".
        int attackboost = (int)pet.boostInfo.boostDict["attack"];

        if (attackboost > 0)
        {
            attack.text += " (+" + attackboost + ")";
        } else if( attackboost < 0)
        {
            attack.text += " (-" + Mathf.Abs(attackboost) + ")";
        }
        
        // The label shows current health, while the boost comes from the maxHealth entry.
        health.text = pet.PetInfo.currentHealth.ToString();
        int healthboost = (int)pet.boostInfo.boostDict["maxHealth"];
        
        if (healthboost > 0)
        {
            health.text += " (+" + healthboost + ")";
        } else if( healthboost < 0)
        {
            health.text += " (-" + Mathf.Abs(healthboost) + ")";
        }

        bounces.text = pet.PetInfo.numBounces.ToString();
        int bounceboost = (int)pet.boostInfo.boostDict["numBounces"];
        
        if (bounceboost > 0)
        {
            bounces.text += " (+" + bounceboost + ")";
        } else if( bounceboost < 0)
        {
            bounces.text += " (-" + Mathf.Abs(bounceboost) + ")";
        }

        velocity.text = pet.PetInfo.launchSpeed.ToString();
        // Speed and bounciness keep the float boost, so 0.25 shows "(+0.25)".
        float speedboost = pet.boostInfo.boostDict["launchSpeed"];
        
        if (speedboost > 0)
        {
            velocity.text += " (+" + speedboost + ")";
        } else if( speedboost < 0)
        {
            velocity.text += " (-" + Mathf.Abs(speedboost) + ")";
        }

        bounciness.text = pet.PetInfo.bounciness.ToString();
        float bounceboostz = pet.boostInfo.boostDict["bounciness"];
        
        if (bounceboostz > 0)
        {
            bounciness.text += " (+" + bounceboostz + ")";
        } else if( bounceboostz < 0)
        {
            bounciness.text += " (-" + Mathf.Abs(bounceboostz) + ")";
        }
    }

    void OnDestroy()
    {
        attack = null;
        def = null;
        health = null;
        velocity = null;
        bounciness = null;
        bounces = null;
    }
}
