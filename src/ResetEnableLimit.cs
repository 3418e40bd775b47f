/*
 * On each enable, zeroes the linked EnableLimit's count and deactivates its onLimit object through
 * the EnablePump, with this component as the enabler.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enable/ResetEnableLimit")]
public class ResetEnableLimit : MonoBehaviour
{
    public EnableLimit limit;

    void OnEnable()
    {
        limit.count = 0;

        if (limit.onLimit != null)
            limit.onLimit.SetActive(false, this, false);
    }
}
