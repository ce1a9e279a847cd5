/*
 * Scrolls the credits container upward by rollSpeed units per second after StartRolling is called.
 */
using UnityEngine;

public class CreditRoll : MonoBehaviour
{
    private bool rolling;
    public RectTransform container;
    public float rollSpeed;

    private void Update()
    {
        if (rolling)
        {
            container.anchoredPosition += Vector2.up * rollSpeed * Time.deltaTime;
        }
    }

    public void StartRolling()
    {
        rolling = true;
    }
}
