/*
 * Language choices with Null as 0, so English starts at 1 and the rest count up.
 */
using UnityEngine;

public enum LanguageType
{
    Null,
    English,
    Chinese,
    German, 
    Spanish,
    French,   Japanese,   Portuguese,  BrazilianPortuguese,  Korean,   Russian,   Polish,   Ukrainian,   Turkish,   Italian,   Hungarian,
}
