/*
 * Draws the settings window: one row per setting, checkboxes for the toggles and sliders for the
 * numbers (whole numbers for thresholds, ticks and importance). Each row's label is the keyed
 * string Zalvilor_SupportBuff_Settings_ followed by the field name. The rows are laid out in two
 * columns, so all of them fit inside the window.
 */
using System;
using UnityEngine;
using Verse;

namespace Zalvilor.SupportBuff
{
    public static class SupportBuffSettingsUI
    {
        public static void Draw(Rect inRect)
        {
            SupportBuffSettings s = SupportBuffMod.Settings;
            var listing = new Listing_Standard();
            listing.Begin(inRect);
            // Set after Begin, which resets the width to the whole rect. A row that would pass the
            // bottom of the rect starts the next column; 17 is the gap between columns.
            listing.ColumnWidth = (inRect.width - 17f) / 2f;
            Int(listing, "thresholdC", ref s.thresholdC, 0, 100);
            Int(listing, "thresholdB", ref s.thresholdB, 0, 100);
            Int(listing, "thresholdA", ref s.thresholdA, 0, 100);
            Int(listing, "thresholdS", ref s.thresholdS, 0, 100);
            Float(listing, "searchRadius", ref s.searchRadius, 1f, 30f);
            Int(listing, "scanIntervalTicks", ref s.scanIntervalTicks, 1, 600);
            Bool(listing, "applyMeleeHit", ref s.applyMeleeHit);
            Bool(listing, "applyMeleeDodge", ref s.applyMeleeDodge);
            Bool(listing, "applyRangedHit", ref s.applyRangedHit);
            Bool(listing, "applyMeleeDamage", ref s.applyMeleeDamage);
            Bool(listing, "applyRangedDamage", ref s.applyRangedDamage);
            Bool(listing, "applyBond", ref s.applyBond);
            Bool(listing, "showSupportLines", ref s.showSupportLines);
            Bool(listing, "developerMode", ref s.developerMode);
            Int(listing, "intimateImportanceThreshold", ref s.intimateImportanceThreshold, 0, 200);
            Float(listing, "meleeHitScale", ref s.meleeHitScale, 0f, 0.1f);
            Float(listing, "meleeHitCap", ref s.meleeHitCap, 0f, 1f);
            Float(listing, "meleeDodgeScale", ref s.meleeDodgeScale, 0f, 0.1f);
            Float(listing, "meleeDodgeCap", ref s.meleeDodgeCap, 0f, 1f);
            Float(listing, "rangedHitScale", ref s.rangedHitScale, 0f, 0.1f);
            Float(listing, "rangedHitCap", ref s.rangedHitCap, 0f, 1f);
            Float(listing, "meleeDamageScale", ref s.meleeDamageScale, 0f, 0.1f);
            Float(listing, "meleeDamageCap", ref s.meleeDamageCap, 0f, 1f);
            Float(listing, "rangedDamageScale", ref s.rangedDamageScale, 0f, 0.1f);
            Float(listing, "rangedDamageCap", ref s.rangedDamageCap, 0f, 1f);
            Float(listing, "bondMeleeHitScale", ref s.bondMeleeHitScale, 0f, 0.1f);
            Float(listing, "bondMeleeHitCap", ref s.bondMeleeHitCap, 0f, 1f);
            Float(listing, "bondMeleeDodgeScale", ref s.bondMeleeDodgeScale, 0f, 0.1f);
            Float(listing, "bondMeleeDodgeCap", ref s.bondMeleeDodgeCap, 0f, 1f);
            Float(listing, "bondRangedHitScale", ref s.bondRangedHitScale, 0f, 0.1f);
            Float(listing, "bondRangedHitCap", ref s.bondRangedHitCap, 0f, 1f);
            Float(listing, "bondMeleeDamageScale", ref s.bondMeleeDamageScale, 0f, 0.1f);
            Float(listing, "bondMeleeDamageCap", ref s.bondMeleeDamageCap, 0f, 1f);
            Float(listing, "bondRangedDamageScale", ref s.bondRangedDamageScale, 0f, 0.1f);
            Float(listing, "bondRangedDamageCap", ref s.bondRangedDamageCap, 0f, 1f);
            listing.End();
        }

        private static string Label(string field) => ("Zalvilor_SupportBuff_Settings_" + field).Translate();

        private static void Bool(Listing_Standard listing, string field, ref bool value)
        {
            listing.CheckboxLabeled(Label(field), ref value);
        }

        private static void Int(Listing_Standard listing, string field, ref int value, int min, int max)
        {
            value = (int)Math.Round(listing.SliderLabeled(Label(field), value, min, max));
        }

        private static void Float(Listing_Standard listing, string field, ref float value, float min, float max)
        {
            value = listing.SliderLabeled(Label(field), value, min, max);
        }
    }
}
