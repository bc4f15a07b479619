/*
 * Per-language support bits that combine, for example Supported|TerminalSupported gives 65.
 */
using System;

namespace sylevo.bookmaker5.data
{
    [Flags]
    public enum LangFlags
    {
        None=0,
        Supported=1,
        BetWebSupported=2,
        PartnerWebSupported=4,
        WebShopSupported=8,
        BetWebDefaultLanguage=16,
        SmartWebSupported=32,
        TerminalSupported=64,
    }
}
