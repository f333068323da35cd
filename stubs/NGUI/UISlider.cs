// Stands in for NGUI's UISlider: a progress bar the player sets (see UIProgressBar for the value and onChange).
public class UISlider : UIProgressBar
{
}
