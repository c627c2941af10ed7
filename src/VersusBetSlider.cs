/*
 * Mirrors the slider's Progress on a progress bar, initializing the bar with the slider and
 * updating it on every refresh.
 */
using UnityEngine;

public class VersusBetSlider : MenuSlider {
    [SerializeField]
    private ProgressBar bar;

    protected override void InitInternal() {
        base.InitInternal();

        bar.Init();
    }

    protected override void Refresh() {
        base.Refresh();

        bar.Set(this.Progress);
    }
}
