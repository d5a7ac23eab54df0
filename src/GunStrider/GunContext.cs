/*
 * Acts as the scene entry point: on Awake it publishes itself as Gun.Context and runs Gun.Init.
 * Each frame it sends an Escape key press to the UI manager as a back action.
 */
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public class GunContext : MonoBehaviour
    {
        private void Awake()
        {
            // This must come before Gun.Init, which takes Context.gameObject on its first line.
            Gun.Context = this;
            Gun.Init();
        }

        private void Update()
        {
            // Unity reports the Android back button as KeyCode.Escape, so this also handles device
            // back presses.
            if (Input.GetKeyDown(KeyCode.Escape))
                Gun.UIManager.OnBackButton();
        }
    }
}
