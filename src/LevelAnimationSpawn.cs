/*
 * Shows spawnItem and plays the attached sound when a Player-tagged collider enters this trigger,
 * then hides the item again two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelAnimationSpawn : MonoBehaviour
{
    [SerializeField]
    private Transform spawnPoints;
    [SerializeField]
    private GameObject spawnItem;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            SpawnAlert();
        }
    }

    /// <summary>
    /// Each trigger entry starts its own timer. With entries at t=0 and t=1.5, the first timer
    /// hides the item at t=2 while the second entry is still showing it.
    /// </summary>
    IEnumerator HideSpawnItemAfterDelay()
    {
        yield return new WaitForSeconds(2);
        spawnItem.SetActive(false);
    }
    private void SpawnAlert()
    {
        spawnItem.SetActive(true);
        audioSource.Play();
        StartCoroutine(HideSpawnItemAfterDelay());
    }
}
