// Stand-in for the touch gesture library's swipe data (SwipeInfo): speed and angle of a swipe.
public class SwipeInfo
{
    public float speed;
    public float angle;
}
