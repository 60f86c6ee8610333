namespace Norvomex.Foundation.Metrics {
	/// <summary>
	/// The codes are the reported numbers. Inserting or reordering a member shifts every implicit
	/// value after it, so add new ones at the end.
	/// </summary>
	enum EventType
	{
		/// <summary>
		/// Numbering starts at 1, so 0 is never a defined event.
		/// </summary>
		AppAction = 1,
		UpdateMetricsStatus,
		SettingsAction,
		SendFileAction,
		ReceiveFileAction,
		DisplayFileAction,
		WhiteboardAction,
		ItemClick,
		FileSelected,
		DiscoverDevices,
		SelfUpdae,
		SendSessionAction,
		ReceiveSessionAction,
		FeedBackAction,
		SoftAPAction,
		SecureModeAction,
		ConnectFailureAction,
	}

	enum VarType
	{
		/// <summary>
		/// Implicit numbering continues from 21, so SelfUpdateVersions is 22 and Trigger is 50.
		/// </summary>
		AppStatus = 20,
		MetricsStatus = 21,
		/// <summary>
		/// Version list.
		/// 支持格式：\"\",\"dolphin,1.3.5.4,dolphin,1.3.5.5,jump,2.2.6.6,rover,vv.iii.bbbb,appbooster,bb.ii.kk.pp\".
		/// 支持不同包共有；app booster不在release筛选范围内，可有可无，不能超过三个app（jump、rover、appbooster）
		/// </summary>
		SelfUpdateVersions,
		/// <summary>
		/// 更新迁移成功或失败
		/// </summary>
		SelfUpdateResult,
		SettingName,
		SettingValue,
		AppSource,
		WiredNetworkCardInfo,
		WirelessNetworkCardInfo,
		PeerDeviceOS,
		/// <summary>
		/// Mixed、File、App、MP3、Photo、Video.
		/// </summary>
		ShareType,
		ItemType,
		/// <summary>
		/// AP/Sta/P2P/BT.
		/// </summary>
		ConnectionType,
		/// <summary>
		/// Things, Computer, Phone, LargeScreen, TV, Tablet, Watch, Car, Unknow, Printer, Camera, XBOOC, BTFeature.
		/// </summary>
		DeviceType,
		TransferTime,
		FileSize,
		/// <summary>
		/// OK, NG, Cancel, Refuse, Invalid
		/// </summary>
		FileResult,
		ItemName,
		TransferSpeed,
		FileResultCode,
		NumObjectsSelected,
		NumDevicesFound,
		SizeObjectsSelected,
		/// <summary>
		/// OK, Cancel, NG.
		/// </summary>
		SessionResult,
		SessionElapsedTime,
		PeerDeviceType,
		UpdateSource,
		FileSizeRange,
		DiscoverElapseTime,
		DiscoveryType,
		Trigger,
		/// <summary>
		/// Trigger ends at 50, so this explicit 52 leaves 51 unused. Entries after it continue from
		/// 52, making AppActiveTime 60.
		/// </summary>
		Level = 52,
		Contact,
		FeedBack,
		SoftAPState,
		SoftAPResult,
		SecureModeType,
		SecureModeStage,
		AppActiveTime
	}
}
