/*
 * Picks a plural category for an integer quantity in a given language and builds a lookup key from
 * it. PluralRuleForQuantity tests the language code against a fixed list of prefixes in order, and
 * the first match decides which per-language rule runs; a code matching no prefix uses the English
 * rule. Each rule returns one of the six shared PluralRule instances, and KeyForQuantity appends
 * that instance's bracketed name to an ID, so all quantities in the same category share one key.
 * Rules work on whole numbers, reading the last digits through % 10 and % 100.
 */
using System;

namespace BranoVex
{
	/// <summary>
	/// Six fixed instances with a private constructor, so categories can be compared by reference
	/// and no other category can be created.
	/// </summary>
	internal sealed class PluralRule
	{
		public static readonly PluralRule Zero = new PluralRule("zero");
		public static readonly PluralRule One = new PluralRule("one");
		public static readonly PluralRule Two = new PluralRule("two");
		public static readonly PluralRule Few = new PluralRule("few");
		public static readonly PluralRule Many = new PluralRule("many");
		public static readonly PluralRule Other = new PluralRule("other");
		
		private readonly String name;
		
		private PluralRule(string name)
		{
			this.name = name;
		}
		
		public override string ToString()
		{
			// The brackets become part of the keys built by KeyForQuantity, for example "[few]".
			return "[" + this.name + "]";
		}
	}
	
	internal static class ALPluralUtil
	{
		/**
		 * Arabic 
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ar
		 */
		private static PluralRule ALArabicPluralRuleForQuantity (int quantity)
		{
			// 0, 1 and 2 have their own categories; other numbers go by their last two digits:
			// 3–10 is few (103 → few), 11–99 is many (111 → many), and 0–2 is other (100, 101, 102
			// → other). Negative numbers give a negative remainder and end as other.
			switch (quantity) {
			case 0:
				return PluralRule.Zero;
			case 1:
				return PluralRule.One;
			case 2:
				return PluralRule.Two;
			default:
				int tempModHundred = quantity % 100;
				if (tempModHundred >= 3 && tempModHundred <= 10)
					return PluralRule.Few;
				// Reached only for remainders outside 3–10; for a positive quantity, 11 and up
				// means 11–99.
				if (tempModHundred >= 11)
					return PluralRule.Many;
				return PluralRule.Other;
			}
		}
		
		/**
		 * Simplified Chinese
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#zh_Hans
		 */
		private static PluralRule ALSimplifiedChinesePluralRuleForQuantity (int quantity)
		{
			// Returns other for every quantity, so KeyForQuantity only ever builds the "[other]"
			// key for this language.
			return PluralRule.Other;
		}
		
		/**
		 * Traditional Chinese
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#zh_Hant
		 */
		private static PluralRule ALTraditionalChinesePluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}
		
		/**
		 * Catalan
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ca
		 */
		private static PluralRule ALCatalanPluralRuleForQuantity (int quantity)
		{
			// Only exactly 1 is one; 0, 21 and everything else are other.
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Croatian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#hr
		 */
		private static PluralRule ALCroatianPluralRuleForQuantity (int quantity)
		{
			// Last digit 1 gives one unless the last two digits are 11 (21 → one, 11 → many); last
			// digit 2–4 gives few unless the last two are 12–14 (22 → few, 13 → many). Everything
			// else, including 0 and 5, is many; this rule never returns other.
			int tempMod10 = quantity % 10;
			int tempMod100 = quantity % 100;
			switch (tempMod10) {
			case 1:
				if (tempMod100 != 11)
					return PluralRule.One;
				break;
			case 2:
			case 3:
			case 4:
				switch (tempMod100) {
				case 12:
				case 13:
				case 14:
					break;
				default:
					return PluralRule.Few;
				}
				break;
			}
			return PluralRule.Many;
		}
		
		/**
		 * Czech
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#cs
		 
		 */
		private static PluralRule ALCzechPluralRuleForQuantity (int quantity)
		{
			// Matches the exact numbers 2–4, not their last digit, so 22 is other while 3 is few.
			switch (quantity) {
			case 1:
				return PluralRule.One;
			case 2:
			case 3:
			case 4:
				return PluralRule.Few;
			}
			return PluralRule.Other;
		}
		
		/**
		 * English
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#en
		 */
		private static PluralRule ALEnglishPluralRuleForQuantity (int quantity)
		{
			// This rule is also the fallback for any language code with no matching prefix.
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * French
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#fr
		 */
		private static PluralRule ALFrenchPluralRuleForQuantity (int quantity)
		{
			// Both 0 and 1 count as one, so zero items takes the singular key; 2 and up are other.
			switch (quantity) {
			case 0:
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * German
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#de
		 */
		private static PluralRule ALGermanPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}

		/**
		 * Danish
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#da
		 */
		static PluralRule ALDanishPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Dutch 
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#nl
		 */
		static PluralRule ALDutchPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Finnish
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#fi
		 */
		static PluralRule ALFinnishPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Greek
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#el
		 */
		private static PluralRule ALGreekPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Hebrew
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#he
		 */
		private static PluralRule ALHebrewPluralRuleForQuantity (int quantity)
		{
			int tempMod10 = quantity % 10;
			// 1 is one and 2 is two; 0 and 3–10 are other; above that, multiples of ten are many
			// (20, 110 → many) and the rest are other (11, 21 → other).
			switch (quantity) {
			
			case 1:
				return PluralRule.One;
			case 2:
				return PluralRule.Two;
			case 0:
			case 3:
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				break;
			default:
				if (tempMod10 == 0)
					return PluralRule.Many;
				break;
			}
			return PluralRule.Other;
		}

		/**
		 * Hungarian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#hu
		 */
		private static PluralRule ALHungarianPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Indonesian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#id
		 */
		static PluralRule ALIndonesianPluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}
		
		/**
		 * Italian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#it
		 */
		static PluralRule ALItalianPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Japanese
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ja
		 */
		private static PluralRule ALJapanesePluralRuleForQuantity (int quantity)
		{
			// Always other, like the Chinese, Indonesian, Korean, Malay, Thai, Turkish and
			// Vietnamese rules.
			return PluralRule.Other;
		}
		
		/**
		 * Korean
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ko
		 */
		private static PluralRule ALKoreanPluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}
		
		/**
		 * Latvian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#lv
		 */
		private static PluralRule ALLatvianPluralRuleForQuantity (int quantity)
		{
			// With a negative quantity both remainders are negative, so -21 does not match the one
			// test and is other.
			int tempMod10 = quantity % 10;
			int tempMod100 = quantity % 100;
			// 0 is zero; a last digit of 1 is one unless the last two digits are 11, so 21 and 101
			// are one but 11 and 111 are other; every other number, including 2 and 10, is other.
			if (quantity == 0)
				return PluralRule.Zero;
			if (quantity == 1)
				return PluralRule.One;
			if (tempMod10 == 1 && tempMod100 != 11)
				return PluralRule.One;
			return PluralRule.Other;
		}
		
		/**
		 * Malay
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ms
		 */
		private static PluralRule ALMalayPluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}
		
		/**
		 * Norwegian Bokmål
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#nb
		 */
		private static PluralRule ALNorwegianBokmalPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}

		/**
		 * Norwegian Nynorsk
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#nn
		 */
		private static PluralRule ALNorwegianNynorskPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}

		/**
		 * Polish
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#pl
		 */
		private static PluralRule ALPolishPluralRuleForQuantity (int quantity)
		{
			int tempMod10 = quantity % 10;
			int tempMod100 = quantity % 100;
			// Only exactly 1 is one, so 21 and 31 are many, unlike the Russian rule; last digit
			// 2–4 gives few unless the last two digits are 12–14 (22, 102 → few; 12 → many); all
			// else, including 0, is many.
			if (quantity == 1)
				return PluralRule.One;
			switch (tempMod10) {
			case 2:
			case 3:
			case 4:
				switch (tempMod100) {
				case 12:
				case 13:
				case 14:
					break;
				default:
					return PluralRule.Few;
				}
				break;
			}
			return PluralRule.Many;
		}

		/**
		 * Portuguese
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#pt
		 */
		private static PluralRule ALPortuguesePluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}

		/**
		 * Romanian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ro
		 */
		private static PluralRule ALRomanianPluralRuleForQuantity (int quantity)
		{
			int tempModHundred = quantity % 100;
			// 0 is few and 1 is one; any other number whose last two digits are 1–19 is few (2,
			// 101, 119 → few), and the rest are other (20, 100 → other).
			switch (quantity) {
			case 0:
				return PluralRule.Few;
			case 1:
				return PluralRule.One;
			default:
				if (tempModHundred >= 1 && tempModHundred <= 19)
					return PluralRule.Few;
				break;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Russian 
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#ru
		 */
		private static PluralRule ALRussianPluralRuleForQuantity (int quantity)
		{
			int tempMod10 = quantity % 10;
			// The last two digits 11–14 are tested first and force many, so 11 and 112 are many;
			// otherwise last digit 1 is one (21, 101), 2–4 is few (22), and the rest, including 0,
			// 5 and 10, are many. Negative numbers give non-positive remainders and fall to many.
			switch (quantity % 100) {
			case 11:
			case 12:
			case 13:
			case 14:
				break;
			default:
				switch (tempMod10) {
				case 1:
					return PluralRule.One;
				case 2:
				case 3:
				case 4:
					return PluralRule.Few;
				}
				break;
			}
			return PluralRule.Many;
		}
		
		/**
		 * Slovak
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#sk
		 */
		private static PluralRule ALSlovakPluralRuleForQuantity (int quantity)
		{
			// Like the Czech rule, this tests the exact numbers 2–4, so 24 is other.
			switch (quantity) {
			case 1:
				return PluralRule.One;
			case 2:
			case 3:
			case 4:
				return PluralRule.Few;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Spanish 
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#es
		 */
		static PluralRule ALSpanishPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Swedish
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#sv
		 */
		private static PluralRule ALSwedishPluralRuleForQuantity (int quantity)
		{
			switch (quantity) {
			case 1:
				return PluralRule.One;
			}
			return PluralRule.Other;
		}
		
		/**
		 * Thai
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#th
		 */
		private static PluralRule ALThaiPluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}

		/**
		 * Turkish
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#tr
		 */
		private static PluralRule ALTurkishPluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}

		/**
		 * Ukrainian
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#uk
		 */
		private static PluralRule ALUkrainianPluralRuleForQuantity (int quantity)
		{
			int tempMod10 = quantity % 10;
			// Same branches as the Russian rule: 21 → one, 23 → few, 13 and 25 → many.
			switch (quantity % 100) {
			case 11:
			case 12:
			case 13:
			case 14:
				break;
			default:
				switch (tempMod10) {
				case 1:
					return PluralRule.One;
				case 2:
				case 3:
				case 4:
					return PluralRule.Few;
				}
				break;
			}
			return PluralRule.Many;
		}
		
		/**
		 * Vietnamese
		 * http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html#vi
		 */
		static PluralRule ALVietnamesePluralRuleForQuantity (int quantity)
		{
			return PluralRule.Other;
		}
		
		
		
		/// <summary>
		/// Language codes are tested with StartsWith in the order below, so a code reaches a later
		/// branch only if no earlier prefix matched; a null code throws at the first test.
		/// </summary>
		public static PluralRule PluralRuleForQuantity (int quantity, string languageCode)
		{
			PluralRule rule;
			
			if (languageCode.StartsWith("ar")) { // handles ar,  ar-SA, ar-TN
				rule = ALArabicPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith("ca")) { 
				rule = ALCatalanPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("zh-Hans")) {
				// Reached only for codes starting "zh-Hans"; plain "zh" or "zh-CN" match neither
				// Chinese prefix and get the English fallback, which gives one for 1.
				rule = ALSimplifiedChinesePluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("zh-Hant")) {
				rule = ALTraditionalChinesePluralRuleForQuantity (quantity);
			} else if(languageCode.StartsWith ("hr")) { // handles hr and hr-HR (croatian)
				rule = ALCroatianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("cs")) {
				rule = ALCzechPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("da")) {
				rule = ALDanishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("nl")) {
				rule = ALDutchPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("en")) { // handles en, en-EN, en-AU, en-GB, en-CA...
				rule = ALEnglishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("fr")) {  // handles fr, fr-CH, fr-FR ... 
				rule = ALFrenchPluralRuleForQuantity (quantity);
			}  else if (languageCode.StartsWith ("de")) { // handles de, de-CH, de-DE, ...
				rule = ALGermanPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("fi")) {
				rule = ALFinnishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("el")) {
				rule = ALGreekPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("he")) {
				rule = ALHebrewPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("hu")) {
				rule = ALHungarianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("id")) {
				rule = ALIndonesianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("it")) {
				rule = ALItalianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("ja")) {
				rule = ALJapanesePluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("ko")) {
				rule = ALKoreanPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("lv")) {
				rule = ALLatvianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("ms")) {
				rule = ALMalayPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("nb")) {
				rule = ALNorwegianBokmalPluralRuleForQuantity (quantity);
			} else if(languageCode.StartsWith ("nn")) {
				rule = ALNorwegianNynorskPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("pl")) {
				rule = ALPolishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("pt")) {
				rule = ALPortuguesePluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("ro")) {
				rule = ALRomanianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("ru")) { // 8 languages: ru, ru_BY, ru_KG, ru_KZ, ru_MD, ru_RU, ru_UA
				rule = ALRussianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("es")) {
				rule = ALSpanishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("sk")) {
				rule = ALSlovakPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("sv")) {
				rule = ALSwedishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("th")) {
				rule = ALThaiPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("tr")) {
				rule = ALTurkishPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("uk")) {
				rule = ALUkrainianPluralRuleForQuantity (quantity);
			} else if (languageCode.StartsWith ("vi")) {
				rule = ALVietnamesePluralRuleForQuantity (quantity);
			} else {
				// Any code that matched none of the prefixes above ends here.
				rule = ALEnglishPluralRuleForQuantity (quantity);
			}
			 		
			return rule;
		}
		
		public static string KeyForQuantity (string id, int quantity, string languageCode)
		{
			// For example KeyForQuantity("item", 5, "ru") gives "item[many]" and
			// KeyForQuantity("item", 1, "fr-FR") gives "item[one]"; the ID is used as is, with no
			// separator before the bracket.
			return id + PluralRuleForQuantity(quantity, languageCode).ToString();
		}
	}
}
