using BepInEx;
using HarmonyLib;

namespace FtkDamagePreview
{
}
