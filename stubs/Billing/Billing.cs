// Stands in for the store's billing service: every purchase answers unpaid, unless a test has set payNext.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Tests")]

public static class Billing
{
    // Only the tests' assembly can reach this; the next purchase answers paid, then it is unpaid again.
    internal static bool payNext;

    public static void Purchase(string productId, Action<bool> done)
    {
        bool paid = payNext;
        payNext = false;
        Debug.Log("Billing: " + productId + (paid ? " paid" : " not paid"));
        done(paid);
    }
}
