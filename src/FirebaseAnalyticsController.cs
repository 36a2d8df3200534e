/*
 * Uses BaseAnalyticsController's registration and event formatting unchanged and adds nothing of
 * its own.
 */
using UnityEngine;

public class FirebaseAnalyticsController : BaseAnalyticsController
{
}
