/*
 * Keeps a static stack of block layers: Show instantiates a prefab whose Awake pushes it, and
 * Remove pops and destroys the newest one, optionally after a delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockLayer : MonoBehaviour {
	static List<BlockLayer> blocks = new List<BlockLayer> ();
    void Awake() {
        blocks.Add(this);
    }

	public static void Show(string name = "BlockLayer2"){
		Instantiate (Resources.Load<BlockLayer> ("CCATS1072/"+ name));
	}

	public static void Remove(float delay = 0){
		if (blocks.Count > 0) {
			BlockLayer block = blocks [blocks.Count - 1];
			blocks.RemoveAt (blocks.Count - 1);
			if(delay>0){
				Destroy (block.gameObject, delay);
			}else{
				Destroy (block.gameObject);
			}
		}
	}

}
