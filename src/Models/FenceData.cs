using System.Collections.Generic;

namespace FenceLite.Models
{
    /// <summary>정리함 하나의 저장 데이터. 위치와 크기는 WPF 단위(1/96인치)입니다.</summary>
    public class FenceData
    {
        public string Title { get; set; } = "새 정리함";
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; } = 320;
        // 말아올려도 펼쳤을 때의 높이를 유지
        public double Height { get; set; } = 220;
        public bool RolledUp { get; set; }

        // 기본값은 설정 창의 기본값 버튼(Reset_Click)과 같음
        public string Color { get; set; } = "#202020";
        public double Opacity { get; set; } = 0.90;
        public int IconSize { get; set; } = 16;
        public bool ShowTitleBar { get; set; } = true;
        public bool ShowLabels { get; set; } = true;
        public bool ShowBorder { get; set; }

        public List<string> Items { get; set; } = new List<string>();
    }
}
