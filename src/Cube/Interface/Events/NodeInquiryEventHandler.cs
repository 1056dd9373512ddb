namespace Cube.Interface.Events { public delegate void NodeInquiryEventHandler(object sender, NodeInquiryEventArgs e); }
