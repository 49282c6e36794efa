/*
 * Drives a sonar marker on a root object that rotates. Init finds four type markers and a target
 * sprite under the root. Set shows one marker and turns the root toward another pawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISonarPoint {
    public GameObject goRoot;
    public List<GameObject> points = new List<GameObject>();
    public GameObject goPointTarget;

    public void Init(GameObject goRoot) {
        this.goRoot = goRoot;
        points.Add(Util.FindGameObject(goRoot, "spr_ally"));
        points.Add(Util.FindGameObject(goRoot, "spr_enemy"));
        points.Add(Util.FindGameObject(goRoot, "spr_friend"));
        points.Add(Util.FindGameObject(goRoot, "spr_infection"));
        goPointTarget = Util.FindGameObject(goRoot, "spr_target");
    }
    
    public void SetVisible(bool visible) {
        goRoot.SetActive(visible);
    }
    
    public void HidePoints() {
        // Points are indexed by the integer value of SonarType, so the order of the Add calls in
        // Init has to match that enum.
        for (var sonarType = SonarType.First; (int)sonarType < 4; sonarType++) {
            points[(int)sonarType].SetActive(false);
        }
        goPointTarget.SetActive(false);
    }
    
    public void Set(SonarType sonarType, bool target, Pawn player, Pawn pawn) {
        HidePoints();
        goRoot.SetActive(true);
        points[(int)sonarType].SetActive(true);
        goPointTarget.SetActive(target);
        var v = pawn.position - player.position;
		// Atan2(-x, y) makes the root's up axis point at the pawn. A pawn straight above gives 0
		// degrees, and a pawn straight to the right gives -90 degrees.
		var ang = Mathf.Atan2(-v.x, v.y);
		var angle = ang * Mathf.Rad2Deg;
		goRoot.transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }
}
