namespace Cube.Diagnostics
{
    /* --------------------------------------------------------------------- */
    ///
    /// IncidentCode
    ///
    /// <summary>
    /// 発生したインシデントのコードを表す値を定義します。
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum IncidentCode
    {
        /// <summary>
        /// 未指定
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// サービスフェイルオーバーを完了しました。
        /// </summary>
        ServiceFailoverCompleted = 190,

        /// <summary>
        /// ノードは使用可能です。
        /// </summary>
        Available = 200,

        /// <summary>
        /// コンセンサス完了しました。
        /// </summary>
        ConsensusSuccessful = 205,

        /// <summary>
        /// ルーティングテーブルに用いるマスター自動登録情報を受信しました。
        /// </summary>
        RouteAvailable = 220,

        /// <summary>
        /// ルーティングテーブルへのエントリを十分収集できました。
        /// </summary>
        RouteSufficient = 260,

        /// <summary>
        /// 切断しました。
        /// </summary>
        Disconnected = 400,

        /// <summary>
        /// 終了しました。
        /// </summary>
        Terminated = 410,

        /// <summary>
        /// サービスフェイルオーバーが開始されました。
        /// </summary>
        ServiceFailoverInitiated = 490,

        /// <summary>
        /// インシデントが発生しました。
        /// </summary>
        Defect = 500,

        /// <summary>
        /// ネットワークに到達できません。
        /// </summary>
        Unreachable = 501,

        /// <summary>
        /// コンセンサス異常が確認されました。
        /// </summary>
        ConsensusDefect = 505,

        /// <summary>
        /// ルーティングテーブルへのマスター自動登録情報が不十分です。
        /// </summary>
        RouteInsufficient = 560
    }
}
