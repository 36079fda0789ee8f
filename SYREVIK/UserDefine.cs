/*
 * Defines license status codes with display labels, plus field-only structs for a registration
 * result, version numbers and a timed command request.
 */
using System;

namespace SYREVIK
{
	/// <summary>
	/// Codes are grouped by range: 0–1 for general outcomes, 1000 and up for license problems, 2000
	/// and up for registration outcomes.
	/// </summary>
	[Serializable]
	public enum LicenseReason
	{
		[LabeledEnum("有効なライセンスです")]
        Right = 0,
		[LabeledEnum("サーバーに接続できませんでした")]
        ServerError = 1,

		[LabeledEnum("正しいライセンスではありません")]
        Invalid = 1000,
		[LabeledEnum("既に他のPCに登録されているライセンスです")]
		OverRegister = 1001,
		[LabeledEnum("ライセンスの使用期限が切れました")]
        ExpireUse = 1002,
		[LabeledEnum("ライセンスのバージョンアップが必要です")]
        ReqVersionUp = 1003,

		/// <summary>
		/// Registration results from register.php.
		/// </summary>
		[LabeledEnum("ライセンスが登録されました")]
		Regular = 2000,
		[LabeledEnum("期限付きのライセンスが登録されました")]
		Expire = 2001,
		[LabeledEnum("ライセンスの登録に失敗しました")]
		WebApiError = 2002,
		[LabeledEnum("ライセンスの移行は一定時間行えません")]
		WebApiTransferError = 2003,
	}

	/// <summary>
	/// Both fields are plain ints, so nothing here converts them to LicenseReason.
	/// </summary>
	public struct RegisterResult
	{
		public int result;
		public int reason;
	}
	public struct VersionInfo
	{
		public int newest;
		public int denied;
	}

    public struct spReqData
    {
        public int cmdid; // !< 命令ID
        public string param; // !< 命令データ
    }
    public struct spReqDataSet
    {
        public spReqData reqData; // !< 実行命令
        public long update;       // !< 実行時間
    }
}
