/*
 * Strip variant that adds fields for a hero button, hero image and name, button fronts and state
 * icons, with no behaviour of its own.
 */
using DG.Tweening;
using Network.Data;
using UnityEngine;
using UnityEngine.UI;

public class VisitorWindowTrainTape : VisitorWindowBaseTape
{
    public HideableButtonBehaviour HeroButton;
    public Image HeroImage;
    public Image HeroImageAlert;

    public Text HeroName;

    public GameObject NormalButtonFront;
    public GameObject LimitedButtonFront;

    public Image ImpossibleIcon;
    public Image OkIcon;
    public Image IncompleteIcon;
}
