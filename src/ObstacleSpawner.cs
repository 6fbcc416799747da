using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns numberOfObstacles obstacles, one every spawnDelay seconds, each further along x and on a
/// randomly chosen lane.
/// </summary>
public class ObstacleSpawner : MonoBehaviour
{
    [SerializeField] private GameObject obstaclePrefab; // Prefab of the obstacle to spawn
    public int numberOfObstacles = 5; // Number of obstacles to spawn
    public float spawnRange = 10f; // Range within which to spawn obstacles
    public Transform topLane; // Top lane spawn point
    public Transform bottomLane; // Bottom lane spawn point
    public float obstacleSpacing = 5f; // Distance between consecutive obstacles
    public float spawnDelay = 1f; // Delay between spawning each obstacle

    void Start()
    {
        StartCoroutine(SpawnObstacles());
    }

    IEnumerator SpawnObstacles()
    {
        // With obstacleSpacing 5, the obstacle at i = 3 lands 15 units to the right of its lane's
        // point, whichever lane is picked.
        for (int i = 0; i < numberOfObstacles; i++)
        {
            Vector3 spawnPosition;

            // Randomly choose between top and bottom lanes
            if (Random.Range(0, 2) == 0)
                spawnPosition = topLane.position + new Vector3(obstacleSpacing * i, 0, 0); // Top Lane
            else
                spawnPosition = bottomLane.position + new Vector3(obstacleSpacing * i, 0, 0); // Bottom Lane

            // Spawn the obstacle at the calculated position
            Instantiate(obstaclePrefab, spawnPosition, Quaternion.identity);

            // Wait for the specified delay before spawning the next obstacle
            yield return new WaitForSeconds(spawnDelay);
        }
    }
}
