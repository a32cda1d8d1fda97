using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Builds one shared ToolTip for every option control on the form. Each hint string is read
		/// once, here, so any later change to the lang fields or StringTable results does not show
		/// until this runs again.
		/// </summary>
		private void SetupToolTips()
		{
			ToolTip toolTip = new ToolTip
			{
				OwnerDraw = true,
				BackColor = Color.Yellow
			};
			toolTip.Draw += DrawToolTip;
			// The hint stays up for 20000 ms (20 seconds), long enough to read the longer texts.
			toolTip.AutoPopDelay = 20000;
			// The hint waits 500 ms of hovering before it appears.
			toolTip.InitialDelay = 500;
			// Moving from one control to the next waits 500 ms before the next hint shows.
			toolTip.ReshowDelay = 500;
			// Hints also appear while the window is not the active one.
			toolTip.ShowAlways = true;
			toolTip.IsBalloon = false;
			toolTip.SetToolTip(pnelFacebook, langCommonGUI);
			toolTip.SetToolTip(btnTheoSau, langTurnOnTheoSau);
			toolTip.SetToolTip(btnTheoSauOff, langTurnOffTheoSau);
			toolTip.SetToolTip(btnNhatBoc, langTurnOnNhatBoc);
			toolTip.SetToolTip(btnNhatBocOff, langTurnOffNhatBoc);
			toolTip.SetToolTip(btnThuPet, langTurnOnThuPet);
			toolTip.SetToolTip(btnThuPetOff, langTurnOffThuPet);
			toolTip.SetToolTip(btnDanhGomQuai, langGroupGatherMob);
			toolTip.SetToolTip(btnDanhTungCon, langGroupSingleTarget);
			toolTip.SetToolTip(btnDanhTheoKey, langGroupFightAfterLead);
			toolTip.SetToolTip(btnDanhTheoTen, langGroupFightByName);
			toolTip.SetToolTip(cboxTuTheo, langAutoFollow);
			toolTip.SetToolTip(numDelay, langNumDelay);
			toolTip.SetToolTip(btnThuGon, langThuGonGUI);
			// The same text variable is reassigned further down so that several controls can share
			// one hint string.
			string text = langAutoFindPath;
			toolTip.SetToolTip(btnLenBai, text);
			toolTip.SetToolTip(btnQuaiKoDanh, langFilterMobs);
			toolTip.SetToolTip(modeTUNGCON, langSingleTarget);
			toolTip.SetToolTip(rdioDanhTheoKey, langFightTeamLead);
			toolTip.SetToolTip(rdioDanhTheoAi, langFightByName);
			toolTip.SetToolTip(numRadius, langRadius);
			toolTip.SetToolTip(numDistance, langDistance);
			toolTip.SetToolTip(cboxBanKinh, langFightRadius);
			toolTip.SetToolTip(cboxNoKS, langKSMode);
			toolTip.SetToolTip(rdioGomQuai, langGomQuai);
			toolTip.SetToolTip(btnGetCurrentPos, langGetCurrentPos);
			toolTip.SetToolTip(btnHoiSucLenBai, langHoiSucLenBai);
			toolTip.SetToolTip(cboxThoLinhChau, langAutoFindTLC);
			toolTip.SetToolTip(btnTTNPC1Add, langPlantingNPC1);
			toolTip.SetToolTip(btnTTNPC2Add, langPlantingNPC2);
			toolTip.SetToolTip(txtToaDoX, langToaDoX);
			toolTip.SetToolTip(txtToaDoY, langToaDoY);
			toolTip.SetToolTip(txtTTNPC1_ID, langNPC1ID);
			toolTip.SetToolTip(txtTTNPC1_X, langNPC1X);
			toolTip.SetToolTip(txtTTNPC1_Y, langNPC1Y);
			toolTip.SetToolTip(txtTTNPC2_ID, langNPC2ID);
			toolTip.SetToolTip(txtTTNPC2_X, langNPC2X);
			toolTip.SetToolTip(txtTTNPC2_Y, langNPC2Y);
			toolTip.SetToolTip(lblTTTime, langPlantingTime);
			toolTip.SetToolTip(lblTTCity, langPlantingCity);
			toolTip.SetToolTip(btnOpenLog, langOpenLogFile);
			text = langAutoUseHP;
			// HP and MP percent controls share one hint on purpose.
			toolTip.SetToolTip(numHPPercent, text);
			toolTip.SetToolTip(numMPPercent, text);
			text = langVeThanhOutItem;
			// A control keeps only the text from its last SetToolTip call, and
			// cboxVeThanhHetThucAn is set again further down.
			toolTip.SetToolTip(cboxVeThanhHetThucAn, text);
			text = langVeThanhBalls;
			toolTip.SetToolTip(cboxVeThanhHetBNM, text);
			toolTip.SetToolTip(cboVeThanh, langAutoVeThanh);
			toolTip.SetToolTip(cboxNMBuffList, langNMBuffList);
			toolTip.SetToolTip(btnListNMBuff, langNMBuffList2);
			toolTip.SetToolTip(cboxNMBuffQuanDoan, langNMBuffQD);
			toolTip.SetToolTip(btnPetList, langNMBuffPetList);
			text = langCSHT;
			// Both pet dropdowns show the same langCSHT hint.
			toolTip.SetToolTip(cboPetCongSinh, text);
			toolTip.SetToolTip(cboPetHuyetTe, text);
			text = langPetAttack;
			toolTip.SetToolTip(cboPetChien, text);
			text = langPetCare;
			toolTip.SetToolTip(numPetHPPercent, text);
			text = langPetAOE;
			toolTip.SetToolTip(cboxAOE, text);
			toolTip.SetToolTip(numBuffPhamVi, langNMBuffPhamVi);
			toolTip.SetToolTip(btnSkillBuffThem, langAddBuffSkill);
			toolTip.SetToolTip(btnSkillBuffDelete, langRemoveBuffSkill);
			toolTip.SetToolTip(cboxSkillOnOff, langSkillOn);
			toolTip.SetToolTip(cboxBuffHoTroOnOff, langBuffSkillOn);
			toolTip.SetToolTip(cboxBuffQuanDoan, langBuffQD);
			toolTip.SetToolTip(cboxCanX2, langAutoX2);
			toolTip.SetToolTip(cboxCanX4, langAutoX4);
			toolTip.SetToolTip(btnChatRecord, langChatRecord);
			toolTip.SetToolTip(btnChatDelete, langChatDelete);
			toolTip.SetToolTip(cboxChatSavedMsg, langChatWithItem);
			toolTip.SetToolTip(cboThanhQuayVe, langThanhQuayVe);
			toolTip.SetToolTip(numGroupID, langSetGroupID);
			toolTip.SetToolTip(cboxTuVaoPT, langAutoJoinPT);
			toolTip.SetToolTip(btnMoiDoi, langAutoInvitePT);
			toolTip.SetToolTip(btnTrieuTap, langTrieuTap);
			toolTip.SetToolTip(cboxTheoSau, langAlwaysFollowLead);
			toolTip.SetToolTip(cboxFullThungVT, langFullThungVT);
			toolTip.SetToolTip(numBanKinhNhat, langBKLooting);
			toolTip.SetToolTip(cboxFullStopNhat, langStopLootingMin);
			toolTip.SetToolTip(cboxTuNhatVatPham, langOnOffLooting);
			toolTip.SetToolTip(rdioNhatList, langLootInList);
			toolTip.SetToolTip(numGiuDoSao, langItemStars);
			toolTip.SetToolTip(numGiuDoDong, langItemLines);
			toolTip.SetToolTip(cboxVutDoKhiFull, langVutItem);
			toolTip.SetToolTip(cboxGiuVuKhi, langKeepWeapon);
			// This call replaces the langVeThanhOutItem hint set earlier, so this text is the one
			// users see.
			toolTip.SetToolTip(cboxVeThanhHetThucAn, langTuVeThanhHTA);
			toolTip.SetToolTip(cboxTuMuaBan, langTuMuaBan);
			toolTip.SetToolTip(cboItemTuHuy, langItemHuy);
			toolTip.SetToolTip(btnItemMuaThem, langItemMuaThem);
			toolTip.SetToolTip(btnMuaNgay, langAutoBuyEnough);
			toolTip.SetToolTip(cboxIsCheDo, langAutoCheDo);
			toolTip.SetToolTip(btnCheDoSettings, langSetupCD);
			toolTip.SetToolTip(cboxGiamDinh, langEnableGiamDinh);
			toolTip.SetToolTip(btnHuyNow, langbtnHuyNow);
			toolTip.SetToolTip(btnSellNow, langbtnSellNow);
			toolTip.SetToolTip(cboxIsKhaiKhoang, langKhaiKhoang);
			toolTip.SetToolTip(cboxIsTrongTrot, langTrongTrot);
			toolTip.SetToolTip(cboxIsAcTac, langAcTac);
			toolTip.SetToolTip(cboxIsAcBa, langAcBa);
			toolTip.SetToolTip(cboxABChayTim, langAcBaChayTim);
			toolTip.SetToolTip(cboxChoParty, langChoPT);
			// These hints come from StringTable methods rather than lang fields. Each is evaluated
			// once, at this call.
			toolTip.SetToolTip(cboxATRunPP, StringTable.ATRunPPTip());
			toolTip.SetToolTip(cboxIsLinhThu, StringTable.LinhThuTip());
			toolTip.SetToolTip(cboxIsTuDuongCon, StringTable.TuDuongConTip());
			toolTip.SetToolTip(cboxLuyenKim, langAutoLK);
			toolTip.SetToolTip(cboxIsXayDung, langAutoXD);
			toolTip.SetToolTip(cboxIsBachHoaDuyen, StringTable.BachHoaDuyenTip());
			toolTip.SetToolTip(numBHDMax, StringTable.BHDMaxTip());
			toolTip.SetToolTip(cboxIsTrungAc, langAutoTrungAc);
			toolTip.SetToolTip(cboxTanThu, langcboxTanThu_Tip);
			toolTip.SetToolTip(cboxIsTBB, StringTable.TBBTip());
			toolTip.SetToolTip(cboxIsTKC, langAutoTKC);
			toolTip.SetToolTip(cboxTKCNhanh, langAutoTKCNhanh);
			toolTip.SetToolTip(leftX, langTKCLeftX);
			toolTip.SetToolTip(RightX, langTKCRightX);
			toolTip.SetToolTip(cboxIsBTD, langMoBTD);
			toolTip.SetToolTip(cboxIsPHLM, langAutoPHLM);
			toolTip.SetToolTip(cboxKyCuoc, langAutoKyCuoc);
			toolTip.SetToolTip(cboxCauPhuc, StringTable.CauPhucTip());
			toolTip.SetToolTip(cboxCauNguyen, StringTable.CauNguyenTip());
			toolTip.SetToolTip(cboxIsDoatBaoRuong, StringTable.DoatBaoRuongTip());
			toolTip.SetToolTip(cboxNhatHop, StringTable.NhatHopTip());
			toolTip.SetToolTip(cboxNhanHop, StringTable.NhanHopTip());
			toolTip.SetToolTip(cboxBRXaPhu, StringTable.BRXaPhuTip());
			toolTip.SetToolTip(cboxBRTLC, langUseTLCtoNPC);
			toolTip.SetToolTip(cboxIsQSM, langQSM);
			toolTip.SetToolTip(btnQSMDiVe, langQSMDiVe);
			toolTip.SetToolTip(cboxDongMon, langDongMon);
			toolTip.SetToolTip(cboxIsQ1, langAutoQ1);
			toolTip.SetToolTip(cboxIsQ2, langAutoQ2);
			toolTip.SetToolTip(cboxQ12Level, langQ12Level);
			toolTip.SetToolTip(numQ12ChoPT, langQ12ChoPT);
			toolTip.SetToolTip(cboxTuHuyNV, langAutoHuyQ);
			toolTip.SetToolTip(cboxHongQPT, langHongQ12);
			toolTip.SetToolTip(cboxDiTheoPP, langPathPoint);
			toolTip.SetToolTip(cboxQ12AutoExtend, langQ12AutoExtend);
			toolTip.SetToolTip(btnQ12Mua1H, langQ12Buy1h);
			toolTip.SetToolTip(btnQ12Mua3H, langQ12Buy3h);
			toolTip.SetToolTip(cboQ1Cau, langQ12BridgeSetup);
			toolTip.SetToolTip(cboxThuHoach, StringTable.ThuHoachTip());
			toolTip.SetToolTip(numBHDBanKinh, StringTable.BHDBanKinhTip());
			toolTip.SetToolTip(cboxIsYTO, langAutoYTO);
			toolTip.SetToolTip(btnDiCanTro, langDiCanTro);
			toolTip.SetToolTip(cboxYTOGiaHan, langYTOGiaHan);
			toolTip.SetToolTip(cboDHAutoPick, StringTable.DHAutoPickTip());
			toolTip.SetToolTip(cboxAutoPK, langPKEnable);
			toolTip.SetToolTip(cboxScheduler, langcboxScheduler);
			toolTip.SetToolTip(cboxPMP, langcboxPMP);
			toolTip.SetToolTip(cboxNhatTuyetDungIm, StringTable.NhatTuyetDungImTip());
		}

		/// <summary>
		/// Handles the Draw event for the shared tooltip by drawing the default parts in order.
		/// </summary>
		private void DrawToolTip(object sender, DrawToolTipEventArgs e)
		{
			// The background goes first, because anything painted after it stays visible.
			e.DrawBackground();
			e.DrawBorder();
			// The text goes last so it sits on top of the background and the border.
			e.DrawText();
		}
	}
}
