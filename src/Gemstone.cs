/*
 * Gemstone item type; it adds nothing to BasicItem's fields or behaviour.
 */
using UnityEngine;

public class Gemstone : BasicItem
{ }
