/*
 * Shows one opponent replay card: avatar, player name, car name with tier icon, rating, and a
 * rendered car preview. Set rebuilds the preview through the menu's preview generator only when
 * the new car looks different, cancelling or releasing the old one first. The returned render
 * texture is kept until it is replaced or the card is destroyed. Pressing the card passes its
 * replay to the parent pane.
 */
using UnityEngine;

public class VersusReplayItem : MonoBehaviour {
    private VersusPane parent;
    private VersusReplay versusReplay;

    [SerializeField]
    private TextMeshBox nameDisplay;
    [SerializeField]
    private TextMesh carNameDisplay;
    [SerializeField]
    private SpriteRenderer carTierDisplay;
    [SerializeField]
    private TextMesh ratingDisplay;
    [SerializeField]
    private MenuButton button;
    [SerializeField]
    private RollerControl rollerControl;
    [SerializeField]
    private Renderer previewRenderer;

    private bool isGeneratingPreview;
    private RenderTexture rt;

    [SerializeField]
    private VersusAvatarFetcher avatarFetcher;

    public void Setup(VersusPane parent, Roller roller) {
        this.parent = parent;
        button.roller = roller;
        rollerControl.roller = roller;
    }

    public void Set(VersusReplay versusReplay, bool enabled) {
        avatarFetcher.FetchAvatar(versusReplay.facebookId);

        // A first Set never counts as the same car, so it always starts a preview.
        bool sameCar = this.versusReplay == null ? false : this.versusReplay.replay.carDescriptor.IsSameVisually(versusReplay.replay.carDescriptor);
        if (!sameCar) {
            // versusReplay still holds the old replay here, so the cancel targets the old car's
            // descriptor.
            if (isGeneratingPreview) {
                CancelPreviewGeneration();
            }
            else {
                ClearRT();
            }

            GeneratePreview(versusReplay.replay.carDescriptor);
        }
        SetActive(true);

        this.versusReplay = versusReplay;
        nameDisplay.SetText(versusReplay.replay.playerName);
        CarData carData = CarManager.Instance.GetCar(versusReplay.replay.carDescriptor.id);
        carNameDisplay.text = carData.displayName;
        carTierDisplay.sprite = MenuSprites.Instance.GetTierIcon(carData.tier);
        ratingDisplay.text = versusReplay.replay.rating.ToString();

        // enabled only toggles the button, and the card itself is always shown.
        button.SetActive(enabled);
    }

    private void GeneratePreview(CarDescriptor carDescriptor) {
        ClearRT();

        isGeneratingPreview = true;
        MenuControl.instance.versusPreviewGenerator.Generate(carDescriptor, PreviewGenerated);
    }

    private void CancelPreviewGeneration() {
        // When the menu control or its generator is missing, the cancel is skipped.
        CarPreviewGenerator generator = MenuControl.instance ? MenuControl.instance.versusPreviewGenerator : null;

        if (generator) {
            generator.CancelGenerating(versusReplay.replay.carDescriptor);
        }
    }

    private void PreviewGenerated(RenderTexture rt) {
        // The renderer may have been destroyed before the preview came back, but the texture is
        // still stored so it can be released.
        if (previewRenderer) {
            previewRenderer.material.mainTexture = rt;
        }

        this.rt = rt;
        isGeneratingPreview = false;
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    private void ClearRT() {
        if (rt) {
            // Release frees the texture's hardware resources, and the reference is then dropped so
            // it is not released twice.
            rt.Release();
            rt.DiscardContents();
            rt = null;
        }
    }

    private void OnDestroy() {
        if (isGeneratingPreview) {
            CancelPreviewGeneration();
        }
        ClearRT();


        avatarFetcher.ClearAvatar();
    }

    #region delegates

    private void PressedAction() {
        parent.ReplayChosen(versusReplay);
    }
    #endregion
}
