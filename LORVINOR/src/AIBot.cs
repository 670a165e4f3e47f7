/*
 * Times and rolls for a computer opponent. SetUpAIBot stores attack and defence ranges and an
 * attack budget, then derives a base interval from the round timer. Each ScheduleNextAttack call
 * spends one attack and sets an absolute Time.time for the next attack, plus a sling moment
 * earlier in that interval. A nextAttack of zero means nothing is scheduled, and callers poll
 * GetNextAttack and GetNextSling against the clock.
 */
using UnityEngine;

public class AIBot
{
    public bool hasSlingScheduled;

    private int minAttack;
    private int maxAttack;
    private int minDef;
    private int maxDef;
    private int attacks;
	private float attackSpeedVariance;
    private float attackSpeed;
    private float nextAttack;
    private float nextSling;

    public void SetUpAIBot(int minAttack, int maxAttack, int minDef, int maxDef,
        int attacks, float speedMultiplier, float attackSpeedVariance) {
        this.minAttack = minAttack;
        this.maxAttack = maxAttack;
        this.minDef = minDef;
        this.maxDef = maxDef;
        this.attacks = attacks;
        this.attackSpeedVariance = attackSpeedVariance;
        SetAttackSpeed(speedMultiplier);
        nextAttack = 0;
    }

    private void SetAttackSpeed(float speedMultiplier) {
        attackSpeed = SlingGameManager.instance.timerPerRound / (speedMultiplier * attacks);
    }
    public bool HasAttackScheduled() {
        return nextAttack != 0;
    }

    public float GetNextAttack() {
        return nextAttack;
    }

    public float GetNextSling() {
        return nextSling;
    }

    public void ScheduleNextAttack() {
        if (attacks > 0) {
			// The interval is the base speed plus or minus up to the variance. Example: speed 4
			// and variance 1 gives something in 3..5.
			float variation = attackSpeed + Random.Range(-1 * attackSpeedVariance, attackSpeedVariance);
			nextAttack = Time.time + variation;
            attacks--;

            hasSlingScheduled = true;
            // The sling lands between a quarter and a half of the interval after now, so it comes
            // before the attack for any positive interval. Example: a variation of 4 puts the
            // sling at +1..+2 and the attack at +4.
            nextSling = Random.Range(Time.time + (variation / 4),
				Time.time + (variation / 2));
        } else {
            nextAttack = 0;
            DLog.Log("Failed to schedule AI attack: " + attacks + " attacks left");
        }
    }

    public int GetAttackPower() {
        // Unity's int Random.Range excludes the maximum, so maxAttack itself is never returned
        // unless it equals minAttack.
        return Random.Range(minAttack, maxAttack);
    }

    public int GetDefPower() {
        return Random.Range(minDef, maxDef);
    }

    public void Reset() {
        // Leaves hasSlingScheduled untouched. After this, ScheduleNextAttack takes its failure
        // branch until SetUpAIBot runs again.
        attacks = 0;
        nextAttack = 0;
    }
}
