using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace bpac
{
    //
    // 概要:
    //     印刷設定
    [TypeIdentifier("90359d74-b7d9-467f-b938-3883f4cab582", "bpac.PrintOptionConstants")]
    public enum PrintOptionConstants
    {
        //
        // 概要:
        //     現在の設定をそのまま使用する
        bpoDefault = 0,
        //
        // 概要:
        //     オートカット指定
        bpoAutoCut = 1,
        //
        // 概要:
        //     カットマーク指定
        bpoCutPause = 2,
        //
        // 概要:
        //     カットマーク指定(bpoCutPause と同じ値)
        bpoCutMark = 2,
        //
        // 概要:
        //     左右反転印刷指定
        bpoMirroring = 4,
        //
        // 概要:
        //     カラー印刷指定
        bpoColor = 8,
        //
        // 概要:
        //     スタンプカラー印刷指定
        bpoStamp = 128,
        //
        // 概要:
        //     ハーフカット指定
        bpoHalfCut = 512,
        //
        // 概要:
        //     チェーン印刷指定
        bpoChainPrint = 1024,
        //
        // 概要:
        //     テールカット指定
        bpoTailCut = 2048,
        //
        // 概要:
        //     QUALITY印刷指定
        bpoQuality = 65536,
        //
        // 概要:
        //     テープテクスチャ印刷指定
        bpoSpecialTape = 524288,
        //
        // 概要:
        //     高速印刷(QL専用)
        bpoHighSpeed = 16777216,
        //
        // 概要:
        //     高解像度印刷(QL専用)
        bpoHighResolution = 33554432,
        //
        // 概要:
        //     倍率カット指定(P-touch専用)
        bpoCutAtEnd = 67108864,
        //
        // 概要:
        //     モノクロ印刷(QL専用)
        bpoMono = 268435456,
        //
        // 概要:
        //     カットなし専用(QL専用)
        bpoNoCut = 268435456,
        //
        // 概要:
        //     IDラベル印刷(PJ専用)
        bpoIdLabel = 268435456,
        //
        // 概要:
        //     RFIDライターの書込み情報で印刷する(PT-P750W専用)
        bpoRfid = 536870912,
        //
        // 概要:
        //     連続印刷
        bpoContinue = 1073741824
    }
}
