namespace Cube.Interface.Events { public delegate void AdapterPromotionEventHandler(object sender, AdapterPromotionEventArgs e); }
