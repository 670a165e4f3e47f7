/*
 * Sets up a fixed battle preview. Pets, shields and effects for the player and the enemy are
 * instantiated from prefabs at the two pet locations of the BattleAnimObject, and then one
 * exchange is played. Start replaces each prefab field with its instance, so the coroutine and
 * OnDestroy work on the instances. PlayAttack waits two seconds, triggers both pets' attack
 * animation, and one second later shows all the hidden shields and effects at once.
 */
using UnityEngine;
using System.Collections;

public class TestBattleScript : MonoBehaviour
{
    public float petScale = 5;
    public GameObject playerPet;
    public GameObject playerEffect;
    public GameObject playerShield;
    public GameObject enemyPet;
    public GameObject enemyEffect;
    public GameObject enemyShield;
    public BattleAnimObject battleAnimation;
    // Use this for initialization
    void Start()
    {
        playerPet = (GameObject)Instantiate(playerPet, battleAnimation.playerPetLocation.transform.position, battleAnimation.playerPetLocation.transform.rotation);
        // Multiplies the prefab's own scale, so with the default petScale of 5 a unit-scale pet
        // becomes 5.
        playerPet.transform.localScale = playerPet.transform.localScale * petScale;
        playerPet.transform.parent = battleAnimation.playerPetLocation.transform;
        
        ChangeLayersRecursively(playerPet, battleAnimation.playerPetLocation.layer);
        
        enemyPet = (GameObject)Instantiate(enemyPet, battleAnimation.enemyPetLocation.transform.position, battleAnimation.enemyPetLocation.transform.rotation);
        enemyPet.transform.localScale = enemyPet.transform.localScale * petScale;
        enemyPet.transform.parent = battleAnimation.enemyPetLocation.transform;

        ChangeLayersRecursively(enemyPet, battleAnimation.playerPetLocation.layer);
        
        // Shields take the location's world position but its local rotation.
        playerShield = (GameObject)Instantiate(playerShield, battleAnimation.playerPetLocation.transform.position, battleAnimation.playerPetLocation.transform.localRotation);
        enemyShield = (GameObject)Instantiate(enemyShield, battleAnimation.enemyPetLocation.transform.position, battleAnimation.enemyPetLocation.transform.localRotation);

        playerShield.transform.parent = battleAnimation.playerPetLocation.transform;
        enemyShield.transform.parent = battleAnimation.enemyPetLocation.transform;
        
        ChangeLayersRecursively(playerShield, battleAnimation.gameObject.layer);
        ChangeLayersRecursively(enemyShield, battleAnimation.gameObject.layer);

        playerShield.SetActive(false);
        enemyShield.SetActive(false);

        // Each side's effect is placed at the opposing pet's location, so the player's attack
        // effect appears on the enemy.
        playerEffect = (GameObject)Instantiate(playerEffect, battleAnimation.enemyPetLocation.transform.position, battleAnimation.enemyPetLocation.transform.localRotation);
        enemyEffect = (GameObject)Instantiate(enemyEffect, battleAnimation.playerPetLocation.transform.position, battleAnimation.playerPetLocation.transform.localRotation);

        playerEffect.transform.parent = battleAnimation.enemyPetLocation.transform;
        enemyEffect.transform.parent = battleAnimation.playerPetLocation.transform;
        
        ChangeLayersRecursively(playerEffect, battleAnimation.gameObject.layer);
        ChangeLayersRecursively(enemyEffect, battleAnimation.gameObject.layer);

        playerEffect.SetActive(false);
        enemyEffect.SetActive(false);

        // Started by name, so StopCoroutine("PlayAttack") can stop it.
        StartCoroutine("PlayAttack");
    }

    IEnumerator PlayAttack()
    {
        yield return new WaitForSeconds(2.0f);
        // Both pet prefabs need an Animator on their root object, or this throws.
        Animator ani = playerPet.GetComponent<Animator>();
        ani.SetTrigger("creature_attack");

        ani = enemyPet.GetComponent<Animator>();
        ani.SetTrigger("creature_attack");

        yield return new WaitForSeconds(1.0f);

        playerEffect.SetActive(true);
        enemyShield.SetActive(true);
        enemyEffect.SetActive(true);
        playerShield.SetActive(true);
    }

    /// <summary>
    /// Walking the child transforms reaches every descendant, inactive ones included.
    /// </summary>
    void ChangeLayersRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            ChangeLayersRecursively(child.gameObject, layer);           
        }
    }
    void OnDestroy()
    {
        playerPet = null;
        playerEffect = null;
        playerShield = null;
        enemyPet = null;
        enemyEffect = null;
        enemyShield = null;
        battleAnimation = null;
    }    
}
