using System.Collections.Generic;

namespace FenceLite.Models
{
    /// <summary>저장되는 전체 상태: 정리함 목록과 트레이 메뉴의 설정</summary>
    public class AppState
    {
        public List<FenceData> Fences { get; set; } = new List<FenceData>();
        public bool Locked { get; set; }
        public bool QuickHideEnabled { get; set; } = true;
        // 첫 실행에서 한 번만 바탕화면 메뉴를 등록하도록 false로 시작
        public bool DesktopMenuInstalled { get; set; }
    }
}
